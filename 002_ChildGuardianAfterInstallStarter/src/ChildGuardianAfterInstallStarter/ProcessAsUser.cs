/*
 * Launches an executable in the active console session under that session's user. Launch takes the
 * session's token with WTSQueryUserToken, duplicates it into a primary token, builds that user's
 * environment block and calls CreateProcessAsUser on the interactive desktop, with the
 * executable's folder as working directory. Each failing Win32 call becomes a Win32Exception
 * carrying its last error code, and the try/finally blocks release the tokens, the environment
 * block and the returned handles on both the success and the failure paths.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ChildGuardianAfterInstallStarter
{
    /// <summary>
    /// Starts a program on the logged-on user's desktop as that user, from an elevated process.
    /// </summary>
    public static class ProcessAsUser
    {
        /// <summary>
        /// MAXIMUM_ALLOWED asks for every access right the caller may get on the new token,
        /// TokenPrimary makes DuplicateTokenEx return the primary token that CreateProcessAsUser
        /// needs, and CREATE_UNICODE_ENVIRONMENT marks the block from CreateEnvironmentBlock as
        /// Unicode.
        /// </summary>
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const int SecurityIdentification = 1;
        private const int TokenPrimary = 1;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        /// <summary>
        /// The Unicode layout matches STARTUPINFOW, which the Unicode CreateProcessAsUser takes;
        /// field order and types must follow the native struct, since cb is computed from this
        /// layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        /// <summary>
        /// Returns the session attached to the physical console; when none is attached it returns
        /// 0xFFFFFFFF, and WTSQueryUserToken then fails and Launch throws.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Starts the program as the user of the console session; throws on failure
        /// </summary>
        public static void Launch(string path)
        {
            IntPtr userToken, primaryToken, environment;
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityIdentification, TokenPrimary, out primaryToken))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // The token from WTSQueryUserToken is needed only to make the duplicate, so it is
                // closed here whether duplication succeeded or threw.
                CloseHandle(userToken);
            }
            try
            {
                if (!CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // winsta0\default names the interactive window station and desktop, so the
                // program's windows show on the user's screen; cb must hold the struct size before
                // the call.
                STARTUPINFO startupInfo = new STARTUPINFO() { lpDesktop = "winsta0\\default" };
                startupInfo.cb = Marshal.SizeOf(startupInfo);
                PROCESS_INFORMATION processInformation;
                // No command line is passed and no handles are inherited.
                bool started = CreateProcessAsUser(primaryToken, path, null, IntPtr.Zero, IntPtr.Zero, false, CREATE_UNICODE_ENVIRONMENT, environment,
                    System.IO.Path.GetDirectoryName(path), ref startupInfo, out processInformation);
                // The error code is read right after CreateProcessAsUser, before
                // DestroyEnvironmentBlock can overwrite the last error.
                int error = Marshal.GetLastWin32Error();
                // The environment block is freed before the result is checked, so it is released
                // whether or not the start succeeded.
                DestroyEnvironmentBlock(environment);
                if (!started)
                {
                    throw new Win32Exception(error);
                }
                // The process and thread handles are closed at once; the started program keeps
                // running, and Launch neither waits for it nor learns its exit code.
                CloseHandle(processInformation.hThread);
                CloseHandle(processInformation.hProcess);
            }
            finally
            {
                // Runs on every path after duplication succeeded, including when
                // CreateEnvironmentBlock or CreateProcessAsUser failed.
                CloseHandle(primaryToken);
            }
        }
    }
}
