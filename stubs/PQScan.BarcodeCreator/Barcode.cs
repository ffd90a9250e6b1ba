// Stand-in for the commercial PQScan.BarcodeCreator library, which no registry serves.
// It holds only the members that src/Program.cs uses and hands the encoding to ZXing.Net.
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;
using ZXing.QrCode.Internal;

namespace PQScan.BarcodeCreator
{
    public enum BarCodeType
    {
        CODE39,
        CODE128,
        DataMatrix,
        PDF417,
        QRCode,
        Azteck,
        EAN13,
        EAN8,
        UPCA
    }

    public enum ErrorCorrectionLevelMode
    {
        L
    }

    public class Barcode
    {
        // A barcode whose type is never set is a CODE128 one.
        public BarCodeType BarType { get; set; } = BarCodeType.CODE128;
        public ErrorCorrectionLevelMode QRCodeECL { get; set; }
        public string Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ImageFormat PictureFormat { get; set; }
        public bool ShowText { get; set; }

        // Encodes Data and saves the image to fileName. Data that the symbology refuses throws.
        public void CreateBarcode(string fileName)
        {
            BarcodeWriter writer = new BarcodeWriter { Format = ToFormat(BarType) };
            writer.Options.Width = Width;
            writer.Options.Height = Height;
            writer.Options.PureBarcode = !ShowText;
            if (BarType == BarCodeType.QRCode && QRCodeECL == ErrorCorrectionLevelMode.L)
                writer.Options.Hints[EncodeHintType.ERROR_CORRECTION] = ErrorCorrectionLevel.L;
            using (Bitmap bitmap = writer.Write(Data))
                bitmap.Save(fileName, PictureFormat);
        }

        private static BarcodeFormat ToFormat(BarCodeType type)
        {
            switch (type)
            {
                case BarCodeType.CODE39: return BarcodeFormat.CODE_39;
                case BarCodeType.DataMatrix: return BarcodeFormat.DATA_MATRIX;
                case BarCodeType.PDF417: return BarcodeFormat.PDF_417;
                case BarCodeType.QRCode: return BarcodeFormat.QR_CODE;
                case BarCodeType.Azteck: return BarcodeFormat.AZTEC;
                case BarCodeType.EAN13: return BarcodeFormat.EAN_13;
                case BarCodeType.EAN8: return BarcodeFormat.EAN_8;
                case BarCodeType.UPCA: return BarcodeFormat.UPC_A;
                default: return BarcodeFormat.CODE_128;
            }
        }
    }
}
