/*
 * Holds a display string and a data value for a list entry, with ToString giving the display text.
 */
namespace ALVORIA.KDTeleWrapper.Controls
{
    public  class cboItem
    {
        string dispVal = string.Empty;
        string dataVal = string.Empty;
        private object dataValObject = null;

        public cboItem(string displayValue, string dataValue)
        {
            dispVal = displayValue;
            dataVal = dataValue;

        }

        public cboItem(string displayValue, object dataValue)
        {
            dispVal = displayValue;
            dataValObject = dataValue;
        }

        public string DisplayValue
        {
            get { return dispVal; }
        }
        public object DataValue
        {
            // An object passed to the object constructor wins; otherwise the string is returned.
            // With the string constructor the object stays null, and a null object yields
            // string.Empty.
            get { if (dataValObject != null) return dataValObject; else return dataVal; }
        }
        public override string ToString()
        {
            return DisplayValue;
        }
    }
}
