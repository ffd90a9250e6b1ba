#!/usr/bin/env bash
# Stand-in for the label printer: a CUPS queue, named as App.config's PrinterName, whose device
# is a file. Each printed ticket replaces $TMPDIR/label-printer.pdf (or /tmp/label-printer.pdf).
set -e
cd "$(dirname "$0")/.."
queue=$(sed -n 's/.*key="PrinterName" value="\([^"]*\)".*/\1/p' src/App.config)
pdf="${TMPDIR:-/tmp}/label-printer.pdf"
grep -q '^FileDevice Yes' /etc/cups/cups-files.conf || echo 'FileDevice Yes' >> /etc/cups/cups-files.conf
running() { lpstat -r 2>/dev/null | grep -qx 'scheduler is running'; }
if ! running; then
  cupsd
  for i in $(seq 50); do running && break; sleep 0.2; done
fi
lpstat -p "$queue" >/dev/null 2>&1 ||
  lpadmin -p "$queue" -E -v "file://$pdf" -m lsb/usr/cupsfilters/Generic-PDF_Printer-PDF.ppd
lpstat -p "$queue"
