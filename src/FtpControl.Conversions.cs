using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Reflection;

namespace ZenteRex{
    public partial class FtpControl : UserControl{

        // MsDos - point in time to Fat Time representation (16bit date, 16 bit time)
        // -0----- year: start from  0 .. 127 (1980+127) 
        // ----0-- month 1..12
        // -----0- day   1..31
        // ------0 hour
        // -------0 min
        // --------0 sec/2
        // C#: has no methods  taking care of FAT time, but: offers standard DateTime
        // compatible to the system's file system...
        //
        // DateTime.Year results to 1 for the min setting, so there will be a -1 diff
        //
        public System.DateTime FromFatDT(UInt16 FatDate, UInt16 FatTime)
        {
 	        // MinValue is year 1, so adding 1979 years gives the FAT base year 1980.
 	        System.DateTime dt = System.DateTime.MinValue;
            dt = dt.AddYears(1979);
            dt = dt.AddYears(FatDate >> 9);
            dt = dt.AddMonths(((FatDate >> 5) & 0x0f)-1);
            dt = dt.AddDays((FatDate & 0x1f)-1);
            dt = dt.AddHours(FatTime >> 11);
            dt = dt.AddMinutes((FatTime >> 5) & 0x3f);
            // Seconds are stored halved in the low five bits; the shift doubles them, for example
            // 0x0A gives 20 s.
            dt = dt.AddSeconds((FatTime << 1) & 0x3f);
            return dt;
        }

        // MsDos - point in time to Fat Time representation (16bit date, 16 bit time)
        // -0----- year: start from  0 .. 127 (1980+127) 
        // ----0-- month 1..12
        // -----0- day   1..31
        // ------0 hour
        // -------0 min
        // --------0 sec/2
        // C#: has no methods  taking care of FAT time, but: offers standard DateTime
        // compatible to the system's file system...
        //
        public void ToFatDT(System.DateTime dt, ref UInt16 FatDate, ref UInt16 FatTime)
        {
			// Years before 1980 or after 2107 do not fit the seven bits.
			FatDate = (UInt16)((dt.Year - 1980)<<9);	// upper 7 bits: years
			FatDate += (UInt16)(dt.Month << 5);
			FatDate += (UInt16)dt.Day;
		
			FatTime = (UInt16)(dt.Hour << 11);
			FatTime += (UInt16)(dt.Minute << 5);
			FatTime += (UInt16)(dt.Second >> 1);
        } 

        private void buttonInfo_Click(object sender, EventArgs e)
        {
            object[] titles = typeof(FtpControl).Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            object[] copyrights = typeof(FtpControl).Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            string s;

            s = ((AssemblyTitleAttribute)titles[0]).Title + "\n" + typeof(FtpControl).Assembly.GetName().Version + "\n"+((AssemblyCopyrightAttribute)copyrights[0]).Copyright;
            MessageBox.Show(s, "INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static int AldarioHexOrIntStringToInt(string aldarioHexString)
        {
            aldarioHexString = aldarioHexString.Trim();
            if (string.IsNullOrEmpty(aldarioHexString))
            {
                return 0;
            }

            try
            {
                // Accepts 1Fh, 0x1F and 16#1F; a lone "h" elsewhere is also stripped.
                if (aldarioHexString.EndsWith("h") || aldarioHexString.StartsWith("0x") || aldarioHexString.StartsWith("16#"))
                {
                    // interprete it as an hex value
                    //
                    string s = aldarioHexString.Replace("h", string.Empty).Replace("0x", string.Empty).Replace("16#", string.Empty).Trim();
                    return int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                }
                else
                {
                    if (aldarioHexString.Length >= 10 && aldarioHexString[0] != '-')
                    {
                        return (int)uint.Parse(aldarioHexString);
                    }
                    else
                    {
                        return int.Parse(aldarioHexString); // decimal
                    }
                }
            }
            catch
            {
                // Any parse failure returns 0, the same value as an empty input.
                return 0;
            }
        }
    }
}
