/*
 * Pairs display text with an optional payload object. The one-argument constructor leaves Data
 * null, and neither value can change after construction.
 */
namespace BLE_Common
{
    class StringValue
    {
        public string Text { get; private set; }
        public object Data { get; private set; }

        public StringValue(string val)
        {
            this.Text = val;
        }
        public StringValue(string val, object data)
        {
            this.Text = val;
            this.Data = data;
        }
    }
}
