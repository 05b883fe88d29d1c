using System;
using System.IO;
using Renci.SshNet;

/// <summary>
/// A remote file opened over one SFTP session. The bytes pass through unchanged (DriveFile's
/// ReadChunk and WriteChunk en- and decrypt them); closing the stream closes the remote file,
/// gives a written file the date handed in (DateTime.MinValue: none) and hands the session back.
/// </summary>
public class EncryptedStream : Stream
{
    private readonly DriveSettings settings;
    private readonly SftpClient session;
    private readonly Stream backing;
    private readonly string remotePath;
    private readonly bool writing;
    private readonly DateTime modified;
    private bool closed;

    public EncryptedStream(DriveSettings settings, SftpClient session, Stream backing, string remotePath,
        bool writing, DateTime modified)
    {
        this.settings = settings;
        this.session = session;
        this.backing = backing;
        this.remotePath = remotePath;
        this.writing = writing;
        this.modified = modified;
    }

    public override bool CanRead
    {
        get { return backing.CanRead; }
    }

    public override bool CanSeek
    {
        get { return backing.CanSeek; }
    }

    public override bool CanWrite
    {
        get { return backing.CanWrite; }
    }

    public override long Length
    {
        get { return backing.Length; }
    }

    public override long Position
    {
        get { return backing.Position; }
        set { backing.Position = value; }
    }

    public override void Flush()
    {
        backing.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return backing.Read(buffer, offset, count);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        backing.Write(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return backing.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        backing.SetLength(value);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !closed)
        {
            closed = true;
            try
            {
                backing.Dispose();
                if (writing && modified != DateTime.MinValue)
                {
                    session.SetLastWriteTimeUtc(remotePath, modified);
                }
            }
            finally
            {
                settings.ReleaseSession(session);
            }
        }
        base.Dispose(disposing);
    }
}
