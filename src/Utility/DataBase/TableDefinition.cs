using System;
using Microsoft.Phone.Data.Linq;
using Microsoft.Phone.Data.Linq.Mapping;
namespace TalmeTra.Utility.DataBase
{

    /// <summary>
    /// Description of a table.
    /// </summary>
    internal class TableDefinition
    {
        /// <summary>
        /// Constructs a new TableDefinition.
        /// </summary>
        /// <param name="tableType">The row type of the table.</param>
        /// <param name="tableName">The name of the table.</param>
        internal TableDefinition(Type tableType, string tableName)
        {
            this.TableRowType = tableType;
            this.TableName = tableName;
        }

        /// <summary>
        /// Gets the row type of the table.
        /// </summary>
        internal Type TableRowType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        internal string TableName
        {
            get;
            private set;
        }

        /// <summary>
        /// Equal only when both row type and table name match. The exact runtime type is compared,
        /// so an instance of a derived class never equals a TableDefinition.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(TableDefinition)) return false;
            return Equals((TableDefinition)obj);
        }

        public bool Equals(TableDefinition other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.TableRowType, this.TableRowType) && Equals(other.TableName, this.TableName);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Keeps to the Equals rule by hashing the same two fields, with a null field
                // counting as 0. Multiplying by 397 spreads the type hash before the XOR, and
                // unchecked lets the product wrap instead of throwing.
                return ((this.TableRowType != null ? this.TableRowType.GetHashCode() : 0) * 397) ^
                       (this.TableName != null ? this.TableName.GetHashCode() : 0);
            }
        }
    }
}
