/*
 * Wraps another stream and forwards every read, write, seek and property to it, so callers can
 * keep one Stream object while the inner stream is swapped or dropped with Attach and Detach.
 */
using System;
using System.IO;

namespace drabetia.share.utils {

	public class CMyStreamSplitter : Stream {
		/// <summary>
		/// Every member uses this without a null check, so a stream must be attached before any
		/// call.
		/// </summary>
		private Stream _st;

		public CMyStreamSplitter() {
			this._st = null;
		}
		public CMyStreamSplitter(Stream st) {
			Attach(st);
		}
		public void Attach(Stream st) {
			this._st = st;
		}
		public void Detach() {
			this._st = null;
		}
		/// <summary>
		/// Detaches only when st is the attached stream; neither Detach overload closes the stream.
		/// </summary>
		public void Detach(Stream st) {
			if ((st != null) && st.Equals(this._st)) {
				this._st = null;
			}
		}
		public override bool CanRead {
			get {
				return this._st.CanRead;
			}
		}
		public override bool CanSeek {
			get {
				return this._st.CanSeek;
			}
		}
		public override bool CanWrite {
			get {
				return this._st.CanWrite;
			}
		}
		public override long Length {
			get {
				return this._st.Length;
			}
		}
		public override long Position {
			get {
				return this._st.Position;
			}

			set {
				this._st.Position = value;
			}
		}
		public override void Flush() {
			this._st.Flush();
		}
		public override long Seek(long offset, SeekOrigin origin) {
			return this._st.Seek(offset, origin);
		}
		public override void SetLength(long value) {
			this._st.SetLength(value);
		}
		public override int Read(byte[] buffer, int offset, int count) {
			return this._st.Read(buffer, offset, count);
		}
		public override void Write(byte[] buffer, int offset, int count) {
			this._st.Write(buffer, offset, count);
		}
	}
}
