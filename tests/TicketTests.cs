/*
 * Each test copies the built program into a new temporary folder, rewrites chosen settings in that
 * copy's config, runs it under mono with six ticket arguments, then waits for the print queue to
 * empty and reads the text and page count of the PDF at one fixed path. The assertions check
 * standard output, the page count, text on the pages and the barcode image files left in the
 * working folder. Because every test shares that PDF path, it is deleted before each run so that a
 * missing file means nothing was printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PrintZDBarCode.Tests
{
    // Runs the built program under mono against the label printer stand-in (stubs/label-printer.sh),
    // one ticket at a time, and reads the PDF that the queue writes.
    public class TicketTests
    {
        const string Pdf = "/tmp/label-printer.pdf";
        const string VIN = "1HGCM82633A004352";
        /// <summary>
        /// Maps the test build folder to the program's build folder by swapping the path segment
        /// and the target framework; for example, .../tests/bin/Debug/net10.0/ becomes
        /// .../src/bin/Debug/net48/.
        /// </summary>
        static readonly string BuildDir = AppContext.BaseDirectory.Replace("/tests/bin/", "/src/bin/").Replace("net10.0", "net48");

        /// <summary>
        /// Text stays null and Pages stays 0 when no PDF was produced.
        /// </summary>
        class Ticket
        {
            public string Output, Dir, Text;
            public int Pages;
        }

        static string Run(string dir, string file, params string[] args)
        {
            // Arguments go through ArgumentList, so a fault list with spaces and semicolons
            // reaches the program as one argument.
            var start = new ProcessStartInfo(file) { WorkingDirectory = dir, RedirectStandardOutput = true };
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Standard output is read to the end before the wait, so a full pipe cannot stall the
            // child; the wait is bounded at 60 seconds and asserted.
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            return output;
        }

        // Prints in a fresh working folder with a copy of the build output; each "key=value" replaces
        // that setting in the copy's config.
        static Ticket Print(string[] args, params string[] settings)
        {
            // A fresh folder per call keeps barcode images from earlier tests from satisfying the
            // File.Exists checks.
            string dir = Directory.CreateTempSubdirectory("ticket").FullName;
            foreach (string file in Directory.GetFiles(BuildDir))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            string config = Path.Combine(dir, "PrintZDBarCode.exe.config");
            string text = File.ReadAllText(config);
            foreach (string setting in settings)
            {
                string[] pair = setting.Split('=');
                // Swaps only the value attribute of the matching key; for example, "PassCopies=2"
                // sets value="2" on key="PassCopies". A key not found in the config leaves the
                // text unchanged.
                text = Regex.Replace(text,
                    $"key=\"{pair[0]}\" value=\"[^\"]*\"", $"key=\"{pair[0]}\" value=\"{pair[1]}\"");
            }
            File.WriteAllText(config, text);
            File.Delete(Pdf);
            var ticket = new Ticket { Dir = dir, Output = Run(dir, "mono", args.Prepend("PrintZDBarCode.exe").ToArray()) };
            // Waits, bounded, until the queue has written the PDF.
            for (int i = 0; i < 300 && Run(dir, "lpstat", "-o") != ""; i++) Thread.Sleep(100);
            // Without a PDF, Text stays null, which the usage and error tests assert.
            if (File.Exists(Pdf))
            {
                ticket.Text = Run(dir, "pdftotext", "-layout", Pdf, "-");
                // Takes the number from the "Pages:" line of the pdfinfo output.
                ticket.Pages = int.Parse(Regex.Match(Run(dir, "pdfinfo", Pdf), @"Pages:\s+(\d+)").Groups[1].Value);
            }
            return ticket;
        }

        [Fact]
        public void WrongArgumentCountPrintsUsageOnly()
        {
            // Five arguments instead of six.
            Ticket ticket = Print(new[] { VIN, "SN42", "LANR7654321", "PASS", "" });
            Assert.Contains("Usage: PrintZDBarCode.exe <VIN> <Serial Number> <LANRERIA Number> <Status> <Fault List> <Tester ID>", ticket.Output);
            Assert.Null(ticket.Text);
        }

        [Fact]
        public void PassTicketPrintsHeadersNumberVinAndBarcodes()
        {
            // A lower-case status still gives a pass ticket, and PassCopies alone sets the two
            // pages. "No765" is FirstPrefix plus characters 5 to 7 of LANR7654321, and "4321" is
            // its last four.
            Ticket ticket = Print(new[] { VIN, "SN42", "LANR7654321", "pass", "", "T7" },
                "FirstHeader=FIRSTHEAD", "SecondHeader=SECONDHEAD", "FirstPrefix=No", "PassCopies=2", "FailCopies=3");
            Assert.Equal("", ticket.Output);
            Assert.Equal(2, ticket.Pages);
            foreach (string shown in new[] { "FIRSTHEAD", "SECONDHEAD", "No765", "4321", VIN })
                Assert.Contains(shown, ticket.Text);
            // Image files are named by the upper-case barcode type plus ".Jpeg".
            Assert.True(File.Exists(Path.Combine(ticket.Dir, "CODE128.Jpeg")));
            Assert.True(File.Exists(Path.Combine(ticket.Dir, "QRCODE.Jpeg")));
        }

        [Fact]
        public void FailTicketPrintsTesterVinSerialAndFaults()
        {
            Ticket ticket = Print(new[] { VIN, "SER9001", "LANR7654321", "FAIL", "E101 brake lamp;E202 horn", "T7" },
                "PassCopies=1", "FailCopies=2");
            Assert.Equal("", ticket.Output);
            Assert.Equal(2, ticket.Pages);
            foreach (string shown in new[] { "Tester #T7", VIN, "SER9001", "E101 brake lamp;E202 horn" })
                Assert.Contains(shown, ticket.Text);
            Assert.True(File.Exists(Path.Combine(ticket.Dir, "CODE128.Jpeg")));
        }

        [Fact]
        public void LongFaultListSpansAsManyPagesAsItNeedsInOrder()
        {
            // Builds "Fault 01" through "Fault 70", joined by semicolons.
            string faults = string.Join(";", Enumerable.Range(1, 70).Select(i => $"Fault {i:00}"));
            Ticket ticket = Print(new[] { VIN, "SER2", "LANR7654321", "FAIL", faults, "T1" }, "FailCopies=1");
            Assert.True(ticket.Pages > 2);
            int last = 0;
            string line = "";
            // Under Mono a page shows about the first line of its chunk: each must start with the next
            // fault, with no fault repeated or glued to another.
            for (int page = 1; page <= ticket.Pages; page++)
            {
                line = Run(ticket.Dir, "pdftotext", "-layout", "-f", $"{page}", "-l", $"{page}", Pdf, "-")
                    .Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("Fault "));
                string[] shown = line.Split(';');
                // Reads the two digits after "Fault "; for example, "Fault 07" gives 7.
                int first = int.Parse(shown[0].Substring(6, 2));
                Assert.True(page == 1 ? first == 1 : first > last, line);
                // The last piece is not checked because it may be cut off at the page edge.
                for (int i = 0; i < shown.Length - 1; i++)
                    Assert.Equal($"Fault {first + i:00}", shown[i]);
                // Records the last fault fully checked; if first is 10 and there are four pieces,
                // 10 through 12 were checked and last is 12, so the next page must start above 12.
                last = first + shown.Length - 2;
            }
            Assert.EndsWith("Fault 70", line);
        }

        [Fact]
        public void FaultTooTallForTheRectanglePrintsOnItsOwnPage()
        {
            // A single fault made long enough to fill more than the rectangle.
            string tall = "E101" + string.Concat(Enumerable.Repeat(" brake lamp circuit open", 14));
            Ticket ticket = Print(new[] { VIN, "SER2", "LANR7654321", "FAIL", tall + ";E202 horn", "T1" }, "FailCopies=1");
            Assert.Equal("", ticket.Output);
            Assert.Equal(2, ticket.Pages);
            Assert.Contains("E101 brake lamp", ticket.Text);
            // The text from page 2 onward must start its first fault line with the second fault.
            Assert.StartsWith("E202 horn", Run(ticket.Dir, "pdftotext", "-f", "2", Pdf, "-")
                .Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("E") || l.StartsWith(";")));
        }

        [Fact]
        public void UnlistedOrLowerCaseBarcodeTypeStillNamesItsFile()
        {
            // A lower-case type and an unknown type must still produce upper-case file names.
            Ticket ticket = Print(new[] { VIN, "SN42", "LANR7654321", "PASS", "", "T7" },
                "BarCodeType1D=code39", "BarCodeType2D=Unlisted");
            Assert.Equal("", ticket.Output);
            Assert.Contains(VIN, ticket.Text);
            Assert.True(File.Exists(Path.Combine(ticket.Dir, "CODE39.Jpeg")));
            Assert.True(File.Exists(Path.Combine(ticket.Dir, "UNLISTED.Jpeg")));
        }

        [Fact]
        public void NonNumericCopiesPrintsTheErrorAndNothing()
        {
            // A copy count that is not a number yields the general error and no PDF.
            Ticket ticket = Print(new[] { VIN, "SN42", "LANR7654321", "PASS", "", "T7" }, "PassCopies=two");
            Assert.Contains("Error in processing the Print Ticket", ticket.Output);
            Assert.Null(ticket.Text);
        }

        [Fact]
        public void ShortLanreriaNumberReportsThePassError()
        {
            // A LANRERIA number too short for the pass layout reports the PASS ticket error.
            Ticket ticket = Print(new[] { VIN, "SN42", "LANR12", "PASS", "", "T7" });
            Assert.Contains("Error in processing the PASS ticket", ticket.Output);
        }
    }
}
