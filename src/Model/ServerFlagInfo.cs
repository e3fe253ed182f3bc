/*
 * Server control flags that AccordModel fills from the server response: upflag with tip selects
 * the update prompt, uid is saved to app settings, and now goes to the loading model.
 */
using System;

namespace TalmeTra.Model
{
    public class ServerFlagInfo
    {
        public string upflag { get; set; }
        public string tip { get; set; }
        public string sver { get; set; }
        public string url { get; set; }
        public string onflag { get; set; }
        public string uid { get; set; }
        public DateTime now { get; set; }
        public string nativeIp { get; set; }
        public bool IsUpdated { get; set; }     //用来辅助判断是否更新
    }
}
