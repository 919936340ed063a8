/*
 * Sets up printing through Windows Forms dialogs that share one PrintDocumentEx, so page-setup
 * choices carry into print and preview. PrintJob shows the print dialog, then on each page hands a
 * device context and a margin rectangle in printer pixels to its handlers, which draw and set the
 * page count. The two Ex classes turn a failure at job start into a message and a cancelled job.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf {
		// Prints to the handle given during PrintJobInit event, with the pixel dimensions base on page margins
	public static class PrintManager {
		/// <summary>
		/// Margins are in hundredths of an inch, so 25 means a quarter inch on each side.
		/// </summary>
		static PrintManager() {
				// Set the defaults for the printer dialogs
			fPageSetupDlg = new PageSetupDialog();
			fPrintDlg = new PrintDialog();
			fPrintPreviewDlg = new PrintPreviewDialog();
			fPrintDoc = new PrintDocumentEx();
			fPrintDoc.PrintController = new StandardPrintControllerEx();
			fPrintDoc.DefaultPageSettings.Margins.Left = 25;
			fPrintDoc.DefaultPageSettings.Margins.Right = 25;
			fPrintDoc.DefaultPageSettings.Margins.Top = 25;
			fPrintDoc.DefaultPageSettings.Margins.Bottom = 25;

			fPageSetupDlg.Document = fPrintDoc;
			fPrintDlg.Document = fPrintDoc;

			fPrintPreviewDlg.Document = fPrintDoc;
			fPrintPreviewDlg.Text = string.Format(UIAssets.GetString("PrintPreviewTitle"), Brand.Instance.BrandName);

			fPrintDlg.AllowSomePages = true;
			fPrintDlg.AllowSelection = true;
			}

		public static PrintDialog PrintDlg {
			get { return fPrintDlg; }
			}
		public static PrintPreviewDialog PrintPreviewDlg {
			get { return fPrintPreviewDlg; }
			}
		public static PageSetupDialog PageSetupDlg {
			get { return fPageSetupDlg; }
			}
		public static System.Drawing.Printing.PrintDocument PrintDoc {
			get { return fPrintDoc; }
			}
		// internal data
		private static PageSetupDialog fPageSetupDlg;

		private static PrintDialog fPrintDlg;

		private static PrintPreviewDialog fPrintPreviewDlg;

		private static System.Drawing.Printing.PrintDocument fPrintDoc;

		// Avoid throwing an exception when the printer has been deleted or disconnected.
		public static bool PrinterValid {
			get {
				bool rtnVal = false;
				try {
					rtnVal = fPrintDlg.PrinterSettings.IsValid;
					}
				catch(Exception e) {
					System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
					}
				return rtnVal;
				}
			}
		}

	public class PrintDocumentEx : System.Drawing.Printing.PrintDocument {
		public bool Canceled {
			get { return fCanceled; }
			set { fCanceled = value; }
			}
		/// <summary>
		/// Once the controller has flagged a failed start, this sets Cancel before each page, so
		/// the job stops before any page is drawn.
		/// </summary>
		protected override void OnQueryPageSettings(System.Drawing.Printing.QueryPageSettingsEventArgs e) {
			e.Cancel = fCanceled;
#pragma warning disable 618
			base.OnQueryPageSettings(e);
#pragma warning restore 618
			}
		protected override void OnBeginPrint(System.Drawing.Printing.PrintEventArgs e) {
			// Cleared at the start of every job. Begin-print runs before the controller's start
			// step, so a flag left by an earlier failed job cannot cancel this one.
			fCanceled = false;
			base.OnBeginPrint(e);
			}
		private bool fCanceled;
		}

	public class StandardPrintControllerEx : System.Drawing.Printing.StandardPrintController {
		public override void OnStartPrint(System.Drawing.Printing.PrintDocument document, System.Drawing.Printing.PrintEventArgs e) {
			try {
				base.OnStartPrint(document, e);
				}
			catch(System.Exception ex) {
				((PrintDocumentEx)document).Canceled = true;
				// The cast relies on the document being a PrintDocumentEx, as PrintManager sets
				// up. The flag then cancels the job at its first page query, while the user sees
				// the error text.
				ViewManager.Show( new MessageViewModel(){Title = UIAssets.GetString("PrintErrorTitle"),
									AcceptText = UIAssets.GetString("OK"),
									 CancelText = string.Empty,
									Description = String.Format( UIAssets.GetString("PrintErrorMessage1"), Brand.Instance.BrandName),
									Instruction = String.Format(UIAssets.GetString("PrintErrorMessage2"), ex.Message)});

				}
 			}
		}

	/// <summary>
	/// PrintJob fills these fields: the range from its constructor, the context handle and the
	/// margin rectangle in printer pixels. The PrintJobInit handler must set EndPage, the last page
	/// number to print.
	/// </summary>
	public class PrintInitEventArgs : System.EventArgs {
		public int PrintRangeStart;
		public int PrintRangeEnd;
		public int HDC;
		public int Left;
		public int Top;
		public int Width;
		public int Height;
		public int EndPage;
		}

	public class PrintJobEventArgs : System.EventArgs {
		public int HDC;
		public int CurrentPage;
		public int OriginOffsetX;
		public int OriginOffsetY;

		public PrintJobEventArgs(int inHDC, int inCurrentPage, int inOriginOffsetX, int inOriginOffsetY) {
			HDC = inHDC;
			CurrentPage = inCurrentPage;
			OriginOffsetX = inOriginOffsetX;
			OriginOffsetY = inOriginOffsetY;
			}
		}

	public class PrintJob {
		public PrintJob(int inRangeStart, int inRangeEnd, string title) {
			fPIEA = new PrintInitEventArgs();

			fPIEA.PrintRangeStart = inRangeStart;
			fPIEA.PrintRangeEnd = inRangeEnd;
			// -1 marks that PrintJobInit has not fired yet; the first page sets it to 1.
			fCurrentPage = -1;
			fDocTitle = title;
			}

		public event EventHandler<PrintInitEventArgs> PrintJobInit;

		public event EventHandler<PrintJobEventArgs> PrintPageExec;

		public event EventHandler<PrintJobEventArgs> PrintJobEnd;

		public void Start() {
			PrintDialog printDlg = PrintManager.PrintDlg;

			printDlg.AllowSomePages = false;
			printDlg.AllowSelection = false;
			printDlg.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.Selection;

			System.Drawing.Printing.PrintDocument printDoc = PrintManager.PrintDoc;

			if(printDlg.ShowDialog() == DialogResult.OK) {
				printDoc.DocumentName = fDocTitle;
				printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(OnPrintPage);
				printDoc.EndPrint += new System.Drawing.Printing.PrintEventHandler(OnEndPrint);
				printDoc.Print();
				// Print returns only after the whole job, and the document is shared, so the
				// handlers are detached here. Otherwise a later job would also drive this one.
				printDoc.PrintPage -= new System.Drawing.Printing.PrintPageEventHandler(OnPrintPage);
				printDoc.EndPrint -= new System.Drawing.Printing.PrintEventHandler(OnEndPrint);
				}
			}

		private void OnPrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ppea) {
			System.Drawing.Graphics g = ppea.Graphics;
			// Dividing the graphics DPI by 100 converts hundredths of an inch to printer pixels:
			// at 600 DPI, a margin of 25 becomes 150 pixels.
			double scaleX = g.DpiX / 100d;
			double scaleY = g.DpiY / 100d;
			double offsetX;
			double offsetY;
			// This is half the gap between the page and the visible area, negated. For example, a
			// width of 850 with 820 visible gives -15, which becomes -90 pixels at 600 DPI.
			offsetX = -(ppea.PageBounds.Width - g.VisibleClipBounds.Width) / 2d;
			offsetY = -(ppea.PageBounds.Height - g.VisibleClipBounds.Height) / 2d;
			IntPtr hdc = g.GetHdc();
			try {
				fPIEA.HDC = hdc.ToInt32();
				// Only the first page fills the rectangle and raises PrintJobInit, so the sizes
				// come from that page's margins.
				if(fCurrentPage == -1) {
					fPIEA.Left = (int)Math.Round(ppea.MarginBounds.Left * scaleX);
					fPIEA.Top = (int)Math.Round(ppea.MarginBounds.Top * scaleY);
					fPIEA.Width = (int)Math.Round(ppea.MarginBounds.Width * scaleX);
					fPIEA.Height = (int)Math.Round(ppea.MarginBounds.Height * scaleY);
					fCurrentPage = 1;
					if(PrintJobInit != null)
						PrintJobInit.Invoke(this, fPIEA);
					}
				// If EndPage is left at 0, no page is drawn and HasMorePages becomes false, so the
				// job ends after one empty page.
				if(fPIEA.EndPage != 0) {
					if(PrintPageExec != null) {
						PrintPageExec.Invoke(this, new PrintJobEventArgs(fPIEA.HDC, fCurrentPage, (int)Math.Round(offsetX * scaleX),
								(int)Math.Round(offsetY * scaleY)));
						}
					}
				}
			catch(Exception e) {
				System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
				}
			finally {
				g.ReleaseHdc(hdc);
				}
			// With EndPage 3 the calls test 1<3, 2<3 and 3<3, so three pages print and the counter
			// ends at 4, the value OnEndPrint reports.
			ppea.HasMorePages = fCurrentPage < fPIEA.EndPage;
			fCurrentPage++;
			}

		private void OnEndPrint(object sender, System.Drawing.Printing.PrintEventArgs e) {
			if(PrintJobEnd != null)
				PrintJobEnd.Invoke(this, new PrintJobEventArgs(0, fCurrentPage, 0, 0));
			}

		PrintInitEventArgs fPIEA;

		string fDocTitle;

		int fCurrentPage;
		}

	public class PrintGraphics : IDisposable {
		/// <summary>
		/// Creates the graphics lazily from the page setup dialog's current settings and returns
		/// the same handle until ReleaseHDC. After a release, a new call creates a new one.
		/// </summary>
		public int GetHDC() {
			if (g == null) {
				PageSetupDialog pageSetupDlg = PrintManager.PageSetupDlg;

				System.Drawing.Printing.PageSettings pgSettings = pageSetupDlg.PageSettings;
				g = PrintManager.PrintDoc.PrinterSettings.CreateMeasurementGraphics(pgSettings);
				hdc = g.GetHdc();
				}
			return hdc.ToInt32();
			}

		public void ReleaseHDC() {
			// Does nothing when no handle is held, so calling it twice, or disposing after it, has
			// no further effect.
			if (g != null) {
				g.ReleaseHdc(hdc);
				g.Dispose();
				g = null;
				}
			}

		#region IDisposable Members
		void IDisposable.Dispose() {
			ReleaseHDC();
			}
		#endregion
		private System.Drawing.Graphics g;

		private IntPtr hdc;
		}
	}
