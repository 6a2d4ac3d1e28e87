using System;
using System.Globalization;
using Bentley.Interop.MicroStationDGN;

namespace FDOAddIn.MS32
{
    public class TextInfo
    {
        /*
         * MicroStationDGN.TextStyle Properties:
         *  FileName
         *  LineSpacingType
         *  LineSpacingValue
         *  name
         */
        public TextStyle TextStyle { get; set; }

        /*
         * Selected text style
         */
        public string TextStyleName { get; set; }

        /*
         * Font to draw a label
         */
        public string FontName { get; set; }

        /*
         * Text size
         */
        public double TextSize { get; set; }

        /*
         * Text justification of one line text, used for multiline text
         */
        public MsdTextJustification Justification { get; set; }

        public Font Font { get; set; }

        /*
         * Additional placement information in current units
         */
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        private static Application app = Bentley.MicroStation.InteropServices.Utilities.ComApp;

        public TextInfo()
        {
            TextStyle = null;
            TextStyleName = null;
            FontName = "Arial";
            Font = null;
            Justification = MsdTextJustification.CenterCenter;
            TextSize = 1.0;
            if (DgnHelper.IsCfgVariableDefined("FDO_MAP_DEFAULT_TEXT_SIZE"))
            {
                string sValue = DgnHelper.GetCfgVariable("FDO_MAP_DEFAULT_TEXT_SIZE", false);
                // The setting is always read with '.' as the decimal separator, whatever the
                // current culture, so "2.5" gives 2.5. A value that fails to parse keeps 1.0.
                NumberFormatInfo numCulture = new NumberFormatInfo();
                numCulture.NumberDecimalSeparator = ".";
                double dValue;
                if (Double.TryParse(sValue, NumberStyles.Number, numCulture, out dValue))
                {
                    TextSize = dValue;
                }
            }
            OffsetX = 0;
            OffsetY = 0;
        }

        public void InitParameters(ModelReference outputModel)
        {
            // Get handle to FDO font in work space
            Font = app.ActiveDesignFile.Fonts.Find(MsdFontType.msdFontTypeWindowsTrueType, FontName, null);
        }
    }
}
