using System;
using System.IO;
using System.Net;

namespace DriveMaker
{
    /// <summary>
    /// One open FTP transfer, used as a stream: reads and writes go to DataStream. Closing it
    /// closes DataStream, then closes Response (a download) or, when Response is null (an upload),
    /// reads the completion reply through Request.GetResponse().
    /// </summary>
    public class FtpTransfer : Stream
    {
        public FtpWebRequest Request;
        public FtpWebResponse Response;
        public Stream DataStream;

        public override bool CanRead { get { return DataStream.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return DataStream.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public override int Read(byte[] buffer, int offset, int count) { return DataStream.Read(buffer, offset, count); }
        public override void Write(byte[] buffer, int offset, int count) { DataStream.Write(buffer, offset, count); }
        public override void Flush() { DataStream.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && DataStream != null)
            {
                DataStream.Close();
                DataStream = null;
                if (Response != null) Response.Close();
                else Request.GetResponse().Close();
            }
            base.Dispose(disposing);
        }
    }
}
