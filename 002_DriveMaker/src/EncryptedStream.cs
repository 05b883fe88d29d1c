using System;
using System.IO;
using Renci.SshNet;

/// <summary>
/// A remote file opened over one SFTP session. The bytes pass through unchanged (DriveFile's
/// ReadChunk and WriteChunk en- and decrypt them); closing the stream closes the remote file,
/// gives a written file the date handed in (DateTime.MinValue: none) and hands the session back.
/// </summary>
public class EncryptedStream : DriveMaker.ForwardingStream
{
    private readonly DriveSettings settings;
    private readonly SftpClient session;
    private readonly string remotePath;
    private readonly bool writing;
    private readonly DateTime modified;
    private bool closed;

    public EncryptedStream(DriveSettings settings, SftpClient session, Stream backing, string remotePath,
        bool writing, DateTime modified)
        : base(backing)
    {
        this.settings = settings;
        this.session = session;
        this.remotePath = remotePath;
        this.writing = writing;
        this.modified = modified;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !closed)
        {
            closed = true;
            try
            {
                Inner.Dispose();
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
