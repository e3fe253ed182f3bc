namespace TalmeTra.Model
{
    /// <summary>
    /// The signed-in user, as the login and user-info answers give it, and the row of the user
    /// table. status: 0 success, 3 wrong name or password. code is the phone's own: the password
    /// the user typed.
    /// </summary>
    public class User
    {
        public int status { get; set; }
        public string passport { get; set; }
        public string nickName { get; set; }
        public string code { get; set; }
    }
}
