/*
 * An engine-neutral parameter for DB's parameterized calls; DBMS turns it into the parameter
 * type of the connection's provider.
 */
namespace Valnotia
{
    public class DBMSIndParameter
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public DBMSIndParameter(string Name, object Value)
        {
            this.Name = Name;
            this.Value = Value;
        }
    }
}
