using System;
using System.IO;
using System.ComponentModel;
using JalreRio.Bookshelf.Base;


namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Copy a file from one disk to another.  Raises ProgressChanged and Completed events.
	/// </summary>
	public class AsyncCopyFile : AsyncTask
	{
		/// <summary>
		/// Also the read buffer of the source FileStream and the write buffer that GetWriter
		/// creates.
		/// </summary>
		public static readonly int BUF_SIZE = 1024 * 3; // 3k
		private CopyData fCD;
		
		
		public AsyncCopyFile(CopyData inCopyData)
		{
			this.fCD = inCopyData;
		}

		public CopyData CopyData
		{
			get { return fCD; }
		}
		
		
		/// <summary>
		///  Executes the copy operation asynchronously.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void ExecuteTask(object sender, DoWorkEventArgs e)
		{
			BinaryWriter bw = null;

			try
			{
				// set up destination
				bw = GetWriter();  // handles overwrite

				// check source for availability of data
				FileInfo source = new FileInfo(fCD.SrcFile);
				if (fCanceled || !source.Exists)
				{
					bw.Flush();
					bw.Close();
					return;
				}
				int fsize = (int)source.Length;

				// this is copying a manifest so, we should check now that we can successfully copy
				// before copying anything...i.e. make sure we have an os + disk space
				if (fsize > 0)
				{
					// insufficientSpace becomes true only when free space is below the file
					// size, and that refuses the copy. If the free-space query fails, the copy
					// goes ahead.
					bool insufficientSpace = false;
					try
					{
						FileInfo target = new FileInfo(this.fCD.DestFile);
						DISKINFO di = Win32Func.GetDiskFreeSpace(target.DirectoryName);
						if (di.ulFreeBytesAvailable < (ulong)fsize)
						{
							insufficientSpace = true;
						}
					}
					catch (Exception)
					{
					}

					if (insufficientSpace)
					{
						throw new Exception(UIAssets.GetString("InsufficientSpaceOnDrive"));
					}

					// The first report gives position 0 of the total. Below, a max of -1 marks an
					// empty source whose total is not meaningful.
					this.ReportProgress(0, fsize);
				}
				else
				{
					this.ReportProgress(0, -1);
				}

				// copy the files
				Stream sFrom = new FileStream(
					this.fCD.SrcFile,
					FileMode.Open,
					FileAccess.Read,
					FileShare.Read,
					AsyncCopyFile.BUF_SIZE
					);
				BinaryReader br = new BinaryReader(sFrom);
				DateTime lastupdate = DateTime.Now;
				long lastelapsed = 0;
				// Seeded at 1 so the loop runs once. It ends when Read returns 0.
				int chunksize = 1;
				int bytesCopied = 0;

				byte[] buffer = new byte[AsyncCopyFile.BUF_SIZE];
				while (chunksize > 0)
				{
					chunksize = br.Read(buffer, 0, AsyncCopyFile.BUF_SIZE);
					// Check for cancel
					if (fCanceled)
					{
						// A cancel leaves whatever part of the destination was already written.
						bw.Flush();
						bw.Close();
						br.Close();
						return;
					}

					if (chunksize > 0)
					{
						bytesCopied += chunksize;
						bw.Write(buffer, 0, chunksize);

						DateTime current = DateTime.Now;
						long elapsed = current.Ticks - lastupdate.Ticks;
						// lastupdate is never reset, so elapsed counts from the start while
						// lastelapsed grows by 2,000,000 ticks (200 ms) per report. For example,
						// reports go out after more than 0, 200 and 400 ms.
						if (elapsed > lastelapsed)
						{
							lastelapsed += 2000000; // 1en+7 = 1 sec, update every 200 ms
							if (fsize > 0)
							{
								this.ReportProgress(bytesCopied, fsize);
							}
							else
							{
								this.ReportProgress(bytesCopied, -1);
							}
						}
					}
				}
				// A final report is always sent so listeners see the full byte count even if the
				// last one was skipped.
				if (fsize > 0)
				{
					this.ReportProgress(bytesCopied, fsize);
				}
				else
				{
					this.ReportProgress(bytesCopied, -1);
				}

				br.Close();
			}
			finally
			{
				// The writer is closed even when an exception escapes, and errors while closing
				// are ignored.
				try
				{
					if (bw != null)
					{
						bw.Flush();
						bw.Close();
					}
				}
				catch (Exception) {}
			}
		}


		/// <summary>
		/// Create the outfile.  Delete any existing file.
		/// </summary>
		private BinaryWriter GetWriter()
		{
			BufferedStream bs = null;
			BinaryWriter bw = null;

			string destFile = this.fCD.DestFile;
			
			// remove any possible pre-existing outfile
			if (File.Exists(destFile))  {
    			// Any existing destination is deleted before writing.
    			File.Delete(destFile);
			}

			FileInfo fi = new FileInfo(this.fCD.DestFile);
            // if dest file is in a new folder name, make the folder now
			if (!fi.Directory.Exists)  {
				fi.Directory.Create();
			}
			
			bs = new BufferedStream(File.Create(destFile), BUF_SIZE);
			bw = new BinaryWriter(bs);

			return bw;
		}
	}
}
