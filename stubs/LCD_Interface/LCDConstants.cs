// Stand-in for the host's LCD interface library (LCD_Interface.dll, beside the application), from
// which WPKBase.GetVersionOfDll reads the display model's version. Only that member.
using System;

namespace LCD.Common
{
  public static class LCDConstants
  {
    public static class Display
    {
      public static class ModelVersion
      {
        public static readonly String INTOUCH_545_VERSION = "5.4.6";
      }
    }
  }
}
