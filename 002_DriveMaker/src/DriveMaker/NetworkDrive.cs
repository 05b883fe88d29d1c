/*
 * Maps and unmaps a Windows network share through the mpr.dll WNet functions, and probes read and
 * write access to it. Callers set UserName, Password, LocalName and RemoteName, then call Map. Map
 * first walks the current connections with EnumerateResources and skips mapping if the share is
 * listed; otherwise it calls WNetAddConnection2W with retries and, on success, registers the
 * object with ConnectionRegistry. Disconnect cancels the connection and is what
 * ConnectionRegistry.DisconnectAll calls. After each native call, the result code and its
 * FormatMessage text are kept in lastErrorCode and lastErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace DriveMaker
{
    public class NetworkDrive
    {
        /// <summary>
        /// Field order, widths and Unicode string marshalling must match the native NETRESOURCEW
        /// layout. Map passes this struct by reference to WNetAddConnection2W, and
        /// EnumerateResources reads enumerated entries back into it with Marshal.PtrToStructure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NetResource
        {
            public int Scope;
            public int dwType;
            public int DisplayType;
            public int Usage;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string LocalName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string RemoteName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string Comment;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string Provider;

            /// <summary>
            /// A null string field concatenates as empty text, so this never throws on partly
            /// filled entries.
            /// </summary>
            public override String ToString()
            {
                return "LocalName: " + LocalName + " RemoteName: " + RemoteName + " Comment: " + Comment + " lpProvider: " + Provider;

            }
        }

        /// <summary>
        /// Returns the Win32 result code directly. SetLastError also lets Marshal.GetLastWin32Error
        /// read the thread's last error afterwards, as ExceptionFormatter does.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2W", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int WNetAddConnection2W(
            ref NetResource netResource,
            [MarshalAs(UnmanagedType.LPWStr)]
            string password,
            [MarshalAs(UnmanagedType.LPWStr)]
            string UserName,
            int dwFlags);

        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2W", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int WNetCancelConnection2W(
            [MarshalAs(UnmanagedType.LPWStr)]
            string name,
            int dwFlags,
            int force);

        /// <summary>
        /// SetLastError is false, so calling this after a WNet call leaves the error reported by
        /// Marshal.GetLastWin32Error as that call set it.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FormatMessageW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = false)]
        static extern uint FormatMessage(
                               uint dwFlags,
                               IntPtr lpSource,
                               uint dwMessageId,
                               uint dwLanguageId,
                               [Out] System.Text.StringBuilder lpBuffer,
                               uint nSize,
                               IntPtr Arguments);

        /// <summary>
        /// The two flags are combined so that FormatMessage looks the code up in the system message
        /// table and leaves %n placeholders unexpanded, which is needed because no Arguments are
        /// passed.
        /// </summary>
        protected const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        protected const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        protected const uint LanguageId = 0x00000800;

        #region NetUseEnum
        /// <summary>
        /// Mirrors the WNet RESOURCE_* scope constants; EnumerateResources opens every enumeration
        /// with Connected.
        /// </summary>
        private enum ResourceScope : uint
        {
            Connected = 0x00000001,
            GlobalNet = 0x00000002,
            Remembered = 0x00000003,
            Recent = 0x00000004,
            Context = 0x00000005
        }

        private enum ResourceType : uint
        {
            Any = 0x00000000,
            Disk = 0x00000001,
            Print = 0x00000002,
            Reserved = 0x00000008,
            Unknown = 0XFFFFFFFF
        }

        private enum ResourceUsage : uint
        {
            Connectable = 0x00000001,
            Container = 0x00000002,
            NoLocalDevice = 0x00000004,
            Sibling = 0x00000008,
            Attached = 0x00000010,
            /// <summary>
            /// 0x13 is Connectable (0x1) | Container (0x2) | Attached (0x10).
            /// </summary>
            All = 0x00000013,
            Reserved = 0x80000000
        }

        /// <summary>
        /// Compared with NetResource.DisplayType to choose which enumerated entries
        /// EnumerateResources keeps; Map asks for Share, which is 0x3.
        /// </summary>
        private enum ResourceDisplayType : uint
        {
            Generic = 0x00000000,
            Domain = 0x00000001,
            Server = 0x00000002,
            Share = 0x00000003,
            File = 0x00000004,
            Group = 0x00000005,
            Network = 0x00000006,
            Root = 0x00000007,
            ShareAdmin = 0x00000008,
            Directory = 0x00000009,
            Tree = 0x0000000a,
            NdsContainer = 0x0000000b
        }


        /// <summary>
        /// The NetResource argument is passed by reference, as the LPNETRESOURCE the call expects;
        /// a default instance with null names stands for the root of the enumeration.
        /// </summary>
        [DllImport("Mpr.dll", EntryPoint = "WNetOpenEnumW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int WNetOpenEnum(
            ResourceScope Scope,
            ResourceType dwType,
            ResourceUsage Usage,
            ref NetResource p,
            out IntPtr enumHandle);

        // Interop signature for MPR.DLL!WNetOpenEnumW
        // http://msdn.microsoft.com/en-us/library/windows/desktop/aa385474(v=vs.85).aspx
        // DWORD WNetOpenEnum(
        // _In_     DWORD dwScope,
        // _In_     DWORD dwType,
        // _In_     DWORD dwUsage,
        // _In_opt_ LPNETRESOURCE lpNetResource,
        // _Out_    LPHANDLE lphEnum
        //);

        [DllImport("Mpr.dll", EntryPoint = "WNetEnumResourceW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int WNetEnumResource(IntPtr enumHandle, ref uint count, IntPtr buffer, ref uint bufferSize);





        // Interop signature for MPR.DLL!WNetEnumResourceW
        // http://msdn.microsoft.com/en-us/library/windows/desktop/aa385473(v=vs.85).aspx
        // DWORD WNetEnumResource(
        //  _In_     HANDLE hEnum,
        //  _Inout_  LPDWORD lpcCount,
        //  _Out_    LPVOID lpBuffer,
        //  _Inout_  LPDWORD lpBufferSize
        // );

        [DllImport("Mpr.dll", EntryPoint = "WNetCloseEnum", SetLastError = true)]
        private static extern int WNetCloseEnum(IntPtr enumHandle);
        #endregion





        /// <summary>
        /// Both credentials start empty and are passed unchanged to WNetAddConnection2W; Clone
        /// copies them.
        /// </summary>
        private string userName;
        private string password;
        /// <summary>
        /// When this is empty, Disconnect cancels by remoteName instead of by local name.
        /// </summary>
        private string localName;
        private string remoteName;
        /// <summary>
        /// Set only by a successful WNetAddConnection2W call in Map, and cleared by Disconnect. A
        /// share that Map finds already connected leaves this false, so Disconnect then makes no
        /// native call.
        /// </summary>
        public bool isConnected;
        /// <summary>
        /// Holds the last WNet result cast from int. Each connect attempt overwrites it, as does
        /// each Disconnect that reaches the native call; lastErrorMessage holds the matching
        /// FormatMessage text.
        /// </summary>
        public uint lastErrorCode;
        /// <summary>
        /// Map's do-while makes one attempt even when this is zero or negative; a value of 3 allows
        /// up to three attempts.
        /// </summary>
        public int RetryCount = 1;    // Number of mapping attempts, default 1
        public String lastErrorMessage = "";

        /// <summary>
        /// Every string starts empty, not null, so the length checks in Disconnect and the path
        /// handling in the probes never see null.
        /// </summary>
        public NetworkDrive()
        {
            userName = String.Empty;
            password = String.Empty;
            localName = String.Empty;
            remoteName = String.Empty;
        }









        public String UserName
        {
            set { userName = value; }
            get { return userName; }
        }
        public String Password
        {
            set { password = value; }
            get { return password; }
        }
        public String LocalName
        {
            set { localName = value; }
            get { return localName; }
        }
        public String RemoteName
        {
            set { remoteName = value; }
            get { return remoteName; }
        }








        /// <summary>
        /// Returns true when Directory.GetFiles on remoteName succeeds and discards the listing.
        /// Any exception, such as access denied, a missing path or an empty name, yields false.
        /// </summary>
        public bool CanListRemote()
        {
            bool result = false;
            try
            {
                System.IO.Directory.GetFiles(remoteName);
                result = true;
            }
            catch
            {
            }
            return result;
        }








        /// <summary>
        /// Probes write access by creating and then deleting a uniquely named file in the share
        /// root. The result is true only if creation, close and delete all succeed; a failed delete
        /// leaves the file behind and returns false.
        /// </summary>
        public bool CanWriteRemote()
        {
            bool result = false;
            try
            {
                String testFile = remoteName;
                // Adds a separator when one is missing, so a remote name without a trailing
                // backslash still yields a file inside the share rather than a sibling name.
                if (testFile.EndsWith("\\") == false)
                {
                    testFile = testFile + "\\";
                }
                // A new Guid per call keeps concurrent probes, and files left by earlier failed
                // deletes, from clashing.
                testFile = testFile + "test.file." + Guid.NewGuid().ToString();
                using (System.IO.StreamWriter sw = System.IO.File.CreateText(testFile))
                {
                    try
                    {
                        // Closing first releases the file handle so that File.Delete can remove
                        // the file; the using block's later Dispose is then harmless.
                        sw.Close();
                        sw.Dispose();
                        System.IO.File.Delete(testFile);
                        result = true;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return result;
        }







        /// <summary>
        /// Returns true when the share is already connected or a connect attempt succeeds. It
        /// returns false after every attempt fails, or on any managed exception.
        /// </summary>
        public bool Map()
        {
            bool result = false;
            try
            {
                int attempt = 0;
                NetResource root;
                root = new NetResource();
                List<NetResource> resources = new List<NetResource>();
                // The root is marked as a container so enumeration descends from it.
                root.Usage = (int)ResourceUsage.Container;
                // Collects the current connections whose display type is Share; only their
                // RemoteName is compared below.
                EnumerateResources(ref resources, root, ResourceScope.Connected, ResourceType.Any, ResourceUsage.All, ResourceDisplayType.Share);
                bool alreadyConnected = false;
                foreach (NetResource item in resources)
                {
                    if (item.RemoteName != null)
                    {
                        // The comparison ignores case, so a differently cased path still counts as
                        // connected. In that case nothing is mapped, registered or marked
                        // connected.
                        if (String.Compare(item.RemoteName, remoteName, true) == 0)
                        {
                            alreadyConnected = true;
                            break;
                        }
                    }
                }
                if (!alreadyConnected)
                {
                    do
                    {
                        NetResource resource = new NetResource();
                        resource.Scope = 0;
                        resource.dwType = (int)ResourceType.Disk;
                        resource.DisplayType = 0;
                        resource.Usage = 0;
                        int flags = 0x00000004;                  // CONNECT_TEMPORARY
                        resource.LocalName = localName;
                        resource.RemoteName = remoteName;
                        resource.Comment = null;
                        resource.Provider = null;

                        // The native signature takes the password before the user name.
                        int errorCode = WNetAddConnection2W(ref resource, password, userName, flags);

                        lastErrorCode = (uint)(errorCode);
                        // FormatMessage runs even on success, so for code 0 lastErrorMessage holds
                        // the system text for success.
                        StringBuilder lpBuffer = new StringBuilder(1024);
                        FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS, IntPtr.Zero, lastErrorCode, LanguageId, lpBuffer, (uint)lpBuffer.Capacity, IntPtr.Zero);
                        lastErrorMessage = lpBuffer.ToString();


                        // Code 85 means the local name is already in use, and it is accepted as
                        // connected as well.
                        if ((errorCode == 0) ||
                            (errorCode == 85))      // ERROR_ALREADY_ASSIGNED
                        {
                            isConnected = true;
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }

                        // The wait also follows the final failed attempt. With RetryCount 3 and
                        // every call failing, Map makes three calls and sleeps three times, about
                        // 1.5 seconds in total.
                        if (!result)
                        {
                            // Failed, wait a short period of time and retry
                            System.Threading.Thread.Sleep(500);
                        }

                        attempt++;
                    }
                    while (result == false && attempt < RetryCount);

                    // Only connections made here are registered, so
                    // ConnectionRegistry.DisconnectAll cancels these and not connections found
                    // already present.
                    if (result == true)
                    {
                        ConnectionRegistry.AddConnection(this);
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return (result);
        }


        /// <summary>
        /// Recursively adds entries from the connected-resources enumeration whose DisplayType
        /// equals displayType, descending into each entry flagged as a container. The open call
        /// uses fixed Connected, Any and zero-usage values; scope, type and usage are only
        /// forwarded to the recursive calls. Returns true once an opened enumeration has been
        /// walked, and false if the open fails or an exception interrupts the walk.
        /// </summary>
        private bool EnumerateResources(ref List<NetResource> resources, NetResource resource, ResourceScope scope, ResourceType type, ResourceUsage usage, ResourceDisplayType displayType)
        {
            bool result = false;
            try
            {
                // Each call, at every recursion level, allocates its own 16384-byte unmanaged
                // buffer, which the outer finally frees.
                uint bufferSize = 16384;
                IntPtr buffer = Marshal.AllocHGlobal((int)bufferSize);
                IntPtr enumHandle = IntPtr.Zero;
                // A count of 1 asks for one entry per WNetEnumResource call, so the returned entry
                // always sits at the start of buffer.
                uint count = 1;
                try
                {
                    int errorCode = WNetOpenEnum(ResourceScope.Connected, ResourceType.Any, 0x0, ref resource, out enumHandle);
                    if (errorCode == 0)
                    {
                        try
                        {
                            do
                            {
                                errorCode = WNetEnumResource(enumHandle, ref count, buffer, ref bufferSize);
                                if (errorCode == 0)
                                {
                                    // PtrToStructure copies the strings into managed strings, so
                                    // the next call can safely reuse the buffer. The parameter
                                    // resource is no longer needed after the open, so it is reused
                                    // here.
                                    resource = (NetResource)Marshal.PtrToStructure(buffer, typeof(NetResource));
                                    if (resource.DisplayType == (int)displayType)
                                    {
                                        resources.Add(resource);
                                    }
                                    // A container entry is opened recursively, with the entry
                                    // itself as the starting point.
                                    if ((resource.Usage & (int)ResourceUsage.Container) == (int)ResourceUsage.Container)
                                    {
                                        EnumerateResources(ref resources, resource, scope, type, usage, displayType);
                                    }
                                }
                                else
                                {
                                    // Code 259 is ERROR_NO_MORE_ITEMS and ends the walk normally.
                                    // Any other code breaks out early but still leaves result
                                    // true.
                                    if (errorCode != 259)
                                    {
                                        break;
                                    }
                                }
                            }
                            while (errorCode != 259);
                            result = true;
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                        finally
                        {
                            // Once the open has succeeded, the enumeration handle is closed on
                            // every exit path.
                            WNetCloseEnum(enumHandle);
                        }
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch (Exception)
            {
            }
            return (result);
        }







        /// <summary>
        /// Finalization calls only Release, which returns true and does nothing else, so dropping
        /// an object does not cancel its connection. Disconnect must be called directly or through
        /// ConnectionRegistry.DisconnectAll.
        /// </summary>
        ~NetworkDrive()
        {
            Release();
        }
        public bool Release()
        {
            return true;
        }

        /// <summary>
        /// Cancels by local name, or by remote name for a connection without one, with flag 1 and
        /// force set, so open files on the drive do not block it; isConnected is cleared whatever
        /// the result.
        /// </summary>
        public bool Disconnect()
        {
            bool result = false;
            try
            {
                // When this object made no connection, or there is no remote name, no native call
                // is made and the result is true.
                if (isConnected && remoteName != null && remoteName.Length > 0)
                {
                    int errorCode = 0;
                    errorCode = WNetCancelConnection2W(String.IsNullOrEmpty(localName) ? remoteName : localName, 0x00000001, 1);
                    lastErrorCode = (uint)(errorCode);
                    // The flag is cleared before the result is checked, so a later Disconnect does
                    // not retry a failed cancel.
                    isConnected = false;
                    StringBuilder lpBuffer = new StringBuilder(1024);
                    FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS, IntPtr.Zero, lastErrorCode, LanguageId, lpBuffer, (uint)lpBuffer.Capacity, IntPtr.Zero);
                    lastErrorMessage = lpBuffer.ToString();

                    if ((errorCode == 0) || (errorCode == 2250))
                    {
                        // Success or already disconnected
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return (result);
        }




        /// <summary>
        /// Copies the credentials, the names and RetryCount, but not isConnected or the error
        /// fields. The copy therefore starts unconnected, and its Disconnect does nothing until its
        /// own Map succeeds.
        /// </summary>
        public NetworkDrive Clone()
        {
            return (new NetworkDrive()
            {
                UserName = userName,
                Password = password,
                LocalName = localName,
                RemoteName = remoteName,
                RetryCount = RetryCount
            }
                );
        }
    }
}
