/*
 * Prints a label for a tested unit from six command-line values, choosing a pass or fail layout by
 * the status argument. Main checks the argument count and hands the values to SOLRIFENPrintTicket,
 * which sets up a PrintDocument with printer name and copy count from the app config and draws
 * each page in its PrintPage handler. A pass prints one page with header text from config, the
 * LANRERIA number, VIN, time and two barcodes. A fail splits the semicolon-separated fault list
 * into chunks that fit a fixed box and prints one page per chunk, each with tester, VIN, serial
 * number and a rotated barcode. Barcodes come from CreateBarCode as JPEG files in the working
 * directory and are read back for drawing.
 */
using System;
using PQScan.BarcodeCreator;
using System.Drawing.Printing;
using System.Configuration;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace PrintZDBarCode
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Any count other than exactly six, including none, prints the usage line and stops
            // without printing.
            if (args.Length != 6)
            {
                Console.WriteLine(string.Format("Usage: {0} <VIN> <Serial Number> <LANRERIA Number> <Status> <Fault List> <Tester ID>",
                AppDomain.CurrentDomain.FriendlyName));
                return;
            }
            string VIN = args[0];
            string serialNo = args[1];
            string LANRERIANo = args[2];
            string status = args[3];
            string faultList = args[4];
            string testerId = args[5];

            SOLRIFENPrintTicket(VIN, serialNo, LANRERIANo, status, faultList, testerId);
        }

        /// <summary>
        /// NameValueCollection.Get returns null for a missing key, and callers use the result as it
        /// comes, so a missing PassCopies or FailCopies makes short.Parse throw and nothing prints.
        /// </summary>
        private static string GetSetting(string setting)
        {
            return ConfigurationManager.AppSettings.Get(setting);
        }

        /// <summary>
        /// Returns the name of the JPEG it wrote, such as "QRCODE.Jpeg" for "qrcode", or "" after
        /// printing the error if creation throws. A type always gets the same file name, so a later
        /// barcode of that type overwrites the earlier file. Size defaults to 50 by 50.
        /// </summary>
        private static String CreateBarCode(string barCodeType, string data, int imageWidth = 50, int imageHeight = 50)
        {
            try
            {
                Barcode barcode = new Barcode();
                // Matching ignores case through ToUpper; a name not listed leaves BarType as the
                // library set it.
                switch (barCodeType.ToUpper())
                {
                    case "CODE39":
                        barcode.BarType = BarCodeType.CODE39;
                        break;
                    case "CODE128":
                        barcode.BarType = BarCodeType.CODE128;
                        break;
                    case "DATAMATRIX":
                        barcode.BarType = BarCodeType.DataMatrix;
                        break;
                    case "PDF417":
                        barcode.BarType = BarCodeType.PDF417;
                        break;
                    case "QRCODE":
                        barcode.BarType = BarCodeType.QRCode;
                        // QR codes get error correction level L, the lowest of the four levels.
                        barcode.QRCodeECL = ErrorCorrectionLevelMode.L;
                        break;
                    case "AZTEC":
                        barcode.BarType = BarCodeType.Azteck;
                        break;
                    case "EAN13":
                        barcode.BarType = BarCodeType.EAN13;
                        break;
                    case "EAN8":
                        barcode.BarType = BarCodeType.EAN8;
                        break;
                    case "UPCA":
                        barcode.BarType = BarCodeType.UPCA;
                        break;
                }

                barcode.Data = data;
                barcode.Width = imageWidth;
                barcode.Height = imageHeight;
                barcode.PictureFormat = ImageFormat.Jpeg;
                barcode.ShowText = false;
                string barcodeImageFile = string.Format("{0}.Jpeg", barCodeType.ToUpper());
                barcode.CreateBarcode(barcodeImageFile);
                return barcodeImageFile;
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error in creating the barcode: " + exc);
                return "";
            }
        }

        private static void SOLRIFENPrintTicket(string VIN, string serialNo, string LANRERIANo, string status, string faultList, string testerId)
        {
            try
            {
                PrintDocument pd = new PrintDocument();
                pd.DefaultPageSettings.Margins = new Margins(10, 10, 10, 10);
                pd.OriginAtMargins = true;                
                // The handler runs once per printed page, and faultList is captured, so each page
                // replaces it with what is left of the list. The next call re-splits only what is
                // left.
                pd.PrintPage += delegate (object sender, PrintPageEventArgs e)
                {
                    // A pass returns before HasMorePages is set, so it stays false and the pass
                    // label is a single page.
                    if (status.ToUpper() == "PASS")
                    {
                        SOLRIFENPrintPassLabel(e, VIN, LANRERIANo);
                        return;
                    }

                    // The fault box is 330 wide and 40 tall at y=50; SplitList measures against
                    // this same box and font, so each chunk fits where SOLRIFENPrintFailLabel
                    // draws it.
                    RectangleF printRect = new RectangleF(0, 50, 330, 40);
                    Font font = new Font("Times New Roman", 8, FontStyle.Bold);
                    ArrayList arrList = SplitList(e.Graphics, font, faultList, printRect);
                    if (arrList.Count > 0) 
                    {
                        SOLRIFENPrintFailLabel(e, VIN, serialNo, arrList[0].ToString(), testerId, printRect);

                        // The chunk just printed and its ';' are dropped, so faultList keeps what is
                        // left of the list for the next page's pass.
                        if (arrList.Count > 1) faultList = faultList.Substring(arrList[0].ToString().Length + 1);
                        arrList.RemoveAt(0);
                    }
                    // Chunks left after removing the printed one ask for another page, which runs
                    // this handler again on the shortened faultList.
                    e.HasMorePages = (arrList.Count > 0);
                };
                // The copy count comes from PassCopies or FailCopies in config, by the same
                // case-insensitive status test as the handler.
                pd.PrinterSettings.Copies = status.ToUpper() == "PASS" ? short.Parse(GetSetting("PassCopies")) : short.Parse(GetSetting("FailCopies"));
                pd.PrinterSettings.PrinterName = GetSetting("PrinterName");
                // Print raises PrintPage once per page until HasMorePages is false; exceptions
                // from it, or from parsing the settings above, are caught below and only written
                // to the console.
                pd.Print();
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error in processing the Print Ticket: " + exc);
            }
        }

        private static void SOLRIFENPrintPassLabel(PrintPageEventArgs e, string VIN, string LANRERIANumber)
        {
            try
            {
                Graphics graphics = e.Graphics;
                // The first four characters are skipped. For "ABCD1234567" this gives "1234567",
                // printed as "123" and then "4567" in the larger font.
                string LANRERIADigits = LANRERIANumber.Substring(4);
                Font font1 = new Font("Times New Roman", 12, FontStyle.Bold);
                Font font2 = new Font("Times New Roman", 14, FontStyle.Bold);
                Font font3 = new Font("Times New Roman", 8, FontStyle.Bold);
                SolidBrush brush = new SolidBrush(Color.Black);
                graphics.DrawString(GetSetting("FirstSuperscript"), font3, brush, 0, 5);
                graphics.DrawString(GetSetting("FirstHeader"), font2, brush, 15, 5);
                graphics.DrawString(GetSetting("FirstPrefix"), font1, brush, 280, 5);
                // LANRERIANumber needs at least seven characters: four skipped and three taken
                // here. Shorter input throws, the catch prints the error, and the page keeps
                // whatever was drawn before.
                graphics.DrawString(LANRERIADigits.Substring(0, 3), font1, brush, 300, 5);
                graphics.DrawString(LANRERIADigits.Substring(3), font2, brush, 330, 2);
                graphics.DrawString(GetSetting("SecondSuperscript"), font3, brush, 0, 25);
                graphics.DrawString(GetSetting("SecondHeader"), font2, brush, 15, 25);
                graphics.DrawString(GetSetting("SecondPrefix"), font1, brush, 280, 25);
                graphics.DrawString(VIN, font1, brush, 300, 25);
                // hh with tt gives 12-hour time, so a time prints as "03:05 PM".
                graphics.DrawString(DateTime.Now.ToString("yyyy-MM-dd hh:mm tt"), font1, brush, 0, 60);
                string barCodeType1D = GetSetting("BarCodeType1D");
                // The 1D barcode encodes the whole LANRERIA number, including the four characters
                // left out of the text. If CreateBarCode returned "", FromFile throws and the
                // catch below handles it.
                Image image1D = Image.FromFile(CreateBarCode(barCodeType1D, LANRERIANumber));
                graphics.DrawImage(image1D, 190, 60);
                string barCodeType2D = GetSetting("BarCodeType2D");
                // The 2D barcode encodes the VIN with an "I" in front, so "ABC123" becomes
                // "IABC123".
                Image image2D = Image.FromFile(CreateBarCode(barCodeType2D, string.Format("I{0}", VIN)));
                graphics.DrawImage(image2D, 140, 8);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error in processing the PASS ticket: " + exc);
            }
        }

        private static void SOLRIFENPrintFailLabel(PrintPageEventArgs e, string VIN, string serialNo, string faultList, string testerId, RectangleF printRect)
        {
            try
            {
                Graphics graphics = e.Graphics;
                Font defaultFont = new Font("Times New Roman", 8, FontStyle.Bold);
                Font boldFont = new Font("Times New Roman", 10, FontStyle.Bold);
                Font largeFont = new Font("Times New Roman", 20, FontStyle.Bold);
                SolidBrush brush = new SolidBrush(Color.Black);
                StringFormat stringFormat = new StringFormat(StringFormatFlags.DirectionVertical);

                // {0:F} uses the current culture's full date and long time pattern.
                graphics.DrawString(string.Format("{0:F}     Tester #{1}", DateTime.Now, testerId), defaultFont, brush, 0, 0);
                graphics.DrawString(VIN, defaultFont, brush, 0, 10);
                graphics.DrawString(serialNo, largeFont, brush, 70, 10);
                // faultList here is one chunk from SplitList, wrapped inside printRect.
                graphics.DrawString(faultList, defaultFont, brush, printRect);
                string barCodeType1D = GetSetting("BarCodeType1D");
                // The serial barcode is asked for at 20 by 20, then turned a quarter turn before
                // it is drawn at x=330 beside the text.
                Image image1D = Image.FromFile(CreateBarCode(barCodeType1D, serialNo, 20, 20));
                image1D.RotateFlip(RotateFlipType.Rotate90FlipNone);
                graphics.DrawImage(image1D, 330, 5);
                // Disposing releases the file, so the next page can write the barcode again.
                image1D.Dispose();
                // DirectionVertical makes "FAILED" run down the label at x=360.
                graphics.DrawString("FAILED", boldFont, brush, 360, 10, stringFormat);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error in processing the FAIL ticket: " + exc);
            }
        }

        /// <summary>
        /// Returns the fault list as chunks that each measure under printRect's height at its
        /// width, or null after printing the error if measuring throws.
        /// </summary>
        private static ArrayList SplitList(Graphics gs, Font font, string str, RectangleF printRect)
        {
            try
            {
                string faultList = string.Empty;
                ArrayList arrList = new ArrayList();
                // Text that fits as a whole goes back unchanged as one chunk, without splitting.
                if (gs.MeasureString(str, font, (int)printRect.Width).Height > printRect.Height)
                {
                    string[] arrFaults = str.Split(new char[] { ';' });
                    foreach (string fault in arrFaults )
                    {
                        // Every chunk but the last loses its trailing ';' below; the last keeps
                        // it. For "A;B;C" where "A;B;" fits but "A;B;C" does not, the chunks are
                        // "A;B" and "C;", and the handler then cuts faultList to "C".
                        if (gs.MeasureString(faultList + fault, font, (int)printRect.Width).Height < printRect.Height)
                                faultList += fault + ";";
                        else
                        {
                            // This removes the trailing ';' appended with the last fault that
                            // fitted, before the chunk is stored. A first fault too tall on its own
                            // has nothing before it to store, and starts the chunk alone.
                            if (faultList.Length > 0)
                            {
                                faultList = faultList.Substring(0,faultList.Length-1);
                                arrList.Add(faultList);
                            }
                            faultList = fault + ";";
                        }
                    }
                }
                else faultList = str;
                // The final chunk, or the whole string when it fit, is always added, so the list
                // has at least one entry, even for empty input.
                arrList.Add(faultList);
                return arrList;
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error in parsing the fault list: " + exc);
                return null;
            }
        }
    }
}
