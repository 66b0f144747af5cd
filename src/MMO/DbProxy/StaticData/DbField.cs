// One column of a static data record or of an account item: the value is a public field, so that the JSON loader
// (StaticDb) and the operation codec (MMO.Common.OperationCodec) can fill and send it.
namespace MMO.DbProxy.StaticData
{
    public class DbField<T>
    {
        public T Value;

        public DbField()
        {
        }

        public DbField(T value)
        {
            Value = value;
        }

        // True when the column holds no value, as an item's id columns that are not of its kind (Value is null).
        public bool IsNull
        {
            get { return Value == null; }
        }

        public static implicit operator DbField<T>(T value)
        {
            return new DbField<T>(value);
        }
    }
}
