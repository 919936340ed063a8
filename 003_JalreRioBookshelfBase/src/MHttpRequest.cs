/*
 * Wraps a native HTTP request handle so .NET code can read and set its URL, state, progress,
 * headers, post data and response fields. Most string fields are stored in the native request as
 * text values under fixed keys. Text and SetText read and write those values, and the public
 * properties map names onto the keys. Each call dereferences fPtr again, so the wrapper keeps no
 * copy of the request's state.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	// Represents a request and its state for use by .NET code
	public class MHttpRequest : IDisposable
	{
		readonly NativeHttpRequest fPtr;

		/// <summary>
		/// Shares the engine's request; each wrapper holds its own reference.
		/// </summary>
		internal unsafe MHttpRequest( NativeRequestHandle* inRequest )
		{
			// The incoming pointer is not kept; fPtr owns the copied handle and disposes only that
			// copy.
			fPtr = new NativeHttpRequest( Module1.CopyRequestHandle( inRequest ) );
		}

		public unsafe MHttpRequest( string inURL )
		{
			// Creates a fresh native request for the URL, owned by this wrapper.
			fPtr = new NativeHttpRequest( hreq.New( inURL ) );
		}

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if ( disposing )
			{
				try ///Dispose_unmanaged
				{
					// The handle is reset, and the finally block still disposes fPtr even if the
					// reset throws.
					UnsafeSettPtr();
				}
				finally
				{
					fPtr.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		unsafe void UnsafeSettPtr()
		{
			fPtr.Reset( 0 );
		}

		// Getters
		unsafe string Text( string inKey ) { return hreq.gText( hreq.dr( fPtr.GetRef() ), inKey ); }
		/// <summary>
		/// Every keyed property below goes through this pair, so adding a field means choosing a
		/// new key.
		/// </summary>
		unsafe void SetText( string inKey, string inValue ) { hreq.sText( hreq.dr( fPtr.GetRef() ), inKey, inValue ); }

		public unsafe string URL { get { return hreq.gURL( hreq.dr( fPtr.GetRef() ) ); } }
		public string ETag { get { return Text( "etag" ); } set { SetText( "etag", value ); } }
		public string Error { get { return Text( "error" ); } set { SetText( "error", value ); } }
		/// <summary>
		/// An empty "type" value falls back to form encoding; a non-empty one is read twice from
		/// native.
		/// </summary>
		public string ContentType { get { return Text( "type" ).Length > 0 ? Text( "type" ) : "application/x-www-form-urlencoded"; } }
		public string DownloadLocation { get { return Text( "file" ); } set { SetText( "file", value ); } }
		public string RootFolder { get { return Text( "root" ); } }
		public string ResponseString { get { return Text( "response" ); } set { SetText( "response", value ); } }
		/// <summary>
		/// Any non-empty "post" text makes the request a POST; clearing it with an empty string
		/// makes it a GET again.
		/// </summary>
		public bool IsPost { get { return Text( "post" ).Length > 0; } }
		public string GetPostData() { return Text( "post" ); }
		public void SetPostData( string inData ) { SetText( "post", inData ); }
		/// <summary>
		/// Encodes the post text as UTF-8 on each read, so "a=é" gives 4 bytes.
		/// </summary>
		public byte[] PostData { get { return System.Text.Encoding.UTF8.GetBytes( GetPostData() ); } }

		/// <summary>
		/// Request headers, kept as "Name: value" lines.
		/// </summary>
		public System.Net.WebHeaderCollection Headers
		{
			get
			{
				System.Net.WebHeaderCollection headers = new System.Net.WebHeaderCollection();
				foreach ( string line in Text( "headers" ).Split( new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries ) )
					headers.Add( line );
				return headers;
			}
		}

		public unsafe int ID { get { return hreq.gRequestID( hreq.dr( fPtr.GetRef() ) ); } }
		/// <summary>
		/// The state enum is narrowed to short when it is stored natively.
		/// </summary>
		public unsafe MHttpRequestState RequestState { get { return (MHttpRequestState)hreq.gGetState( hreq.dr( fPtr.GetRef() ) ); } set	{ hreq.sSetState( hreq.dr( fPtr.GetRef() ), (short)value, true ); } }
		public unsafe MHttpResponseLocation ResponseLocation { get { return (MHttpResponseLocation)hreq.gResponseLocation( hreq.dr( fPtr.GetRef() ) ); } set { hreq.sResponseLocation( hreq.dr( fPtr.GetRef() ), (short)value ); } }
		public unsafe bool AllowResume
		{
			// The bool crosses to native code as one byte.
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return hreq.gAllowResume( hreq.dr( fPtr.GetRef() ) ); }
			[param: MarshalAs( UnmanagedType.U1 )]
			set { hreq.sAllowResume( hreq.dr( fPtr.GetRef() ), value ); }
		}

		#region Interface
		public unsafe void SetProgress( int pos, int max )
		{
			// Stores position and maximum separately; GetProgressPos and GetProgressMax read them
			// back one at a time.
			hreq.sProgress( hreq.dr( fPtr.GetRef() ), pos, max );
		}

		public unsafe float GetProgress()
		{
			return hreq.gProgress( hreq.dr( fPtr.GetRef() ) );
		}

		// Progress
		public unsafe int GetProgressPos()
		{
			return hreq.gProgressPos( hreq.dr( fPtr.GetRef() ) );
		}

		public unsafe int GetProgressMax()
		{
			return hreq.gProgressMax( hreq.dr( fPtr.GetRef() ) );
		}
		#endregion
	}
}
