/*
 * Reads and grants Windows account rights (such as logon rights) through the LSA policy functions
 * of advapi32. The constructor opens one policy handle on the local machine with full access and
 * throws if that fails. GetRights and SetRight both use that handle and first turn the account
 * name into a binary SID. Any nonzero NTSTATUS is converted to a Win32Exception. Dispose closes
 * the handle, so the object must be disposed once and not used afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace VALRITO.Libraries.Utils.Windows.Security
{
    /// <summary>
    /// Reads and grants account rights through the local security authority policy (advapi32); holds one policy
    /// handle until disposed.
    /// </summary>
    public sealed class LocalSecurityAuthorityController : IDisposable
    {
        /// <summary>
        /// Full policy access mask; opening with it normally needs administrative rights, otherwise
        /// the constructor throws.
        /// </summary>
        private const int PolicyAllAccess = 0x000F0FFF;
        /// <summary>
        /// NTSTATUS returned when the account has no rights assigned; GetRights treats it as an
        /// empty result, not an error.
        /// </summary>
        private const uint StatusObjectNameNotFound = 0xC0000034;
        /// <summary>
        /// Opened in the constructor and set back to zero by Dispose; after disposal the LSA calls
        /// get a zero handle.
        /// </summary>
        private IntPtr _policyHandle;

        /// <summary>
        /// Counted UTF-16 string as LSA expects it: Length and MaximumLength are in bytes, not
        /// characters, and the buffer need not be null-terminated.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LsaUnicodeString
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LsaObjectAttributes
        {
            public int Length;
            public IntPtr RootDirectory, ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor, SecurityQualityOfService;
        }

        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(IntPtr systemName, ref LsaObjectAttributes attributes, int access, out IntPtr policyHandle);
        [DllImport("advapi32.dll")]
        private static extern uint LsaEnumerateAccountRights(IntPtr policyHandle, byte[] accountSid, out IntPtr rights, out uint count);
        [DllImport("advapi32.dll")]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LsaUnicodeString[] rights, uint count);
        [DllImport("advapi32.dll")]
        private static extern uint LsaFreeMemory(IntPtr buffer);
        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policyHandle);
        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        public LocalSecurityAuthorityController()
        {
            // Every field except Length stays zero, which is what LsaOpenPolicy expects; Length
            // must be the marshalled size of the struct.
            var attributes = new LsaObjectAttributes { Length = Marshal.SizeOf(typeof(LsaObjectAttributes)) };
            Check(LsaOpenPolicy(IntPtr.Zero, ref attributes, PolicyAllAccess, out _policyHandle));
        }

        /// <summary>
        /// Returns the rights held by the account (e.g. "SeServiceLogonRight"); none when the account holds none.
        /// </summary>
        public IList<string> GetRights(string accountName)
        {
            var result = new List<string>();
            // GetSid throws first if the name cannot be resolved, before any LSA call is made.
            uint status = LsaEnumerateAccountRights(_policyHandle, GetSid(accountName), out IntPtr rights, out uint count);
            if (status == StatusObjectNameNotFound) return result;
            Check(status);
            int size = Marshal.SizeOf(typeof(LsaUnicodeString));
            for (int i = 0; i < count; i++)
            {
                // Steps through the returned array of structs by byte offset; e.g. with a 16-byte
                // struct on 64-bit, the third entry starts 32 bytes past rights.
                var right = (LsaUnicodeString)Marshal.PtrToStructure(new IntPtr(rights.ToInt64() + i * size), typeof(LsaUnicodeString));
                // Length is in bytes, so it is halved to get the UTF-16 character count.
                result.Add(Marshal.PtrToStringUni(right.Buffer, right.Length / 2));
            }
            // The array was allocated by LSA and must be released with LsaFreeMemory, not with a
            // Marshal free call.
            LsaFreeMemory(rights);
            return result;
        }

        /// <summary>
        /// Grants the right (a <see cref="LocalSecurityAuthorityRights"/> name) to the account.
        /// </summary>
        public void SetRight(string accountName, string privilegeName)
        {
            // Lengths are in bytes: "SeServiceLogonRight" has 19 chars, so Length is 38 and
            // MaximumLength is 40, which counts the terminator that StringToHGlobalUni writes.
            var right = new LsaUnicodeString
            {
                Buffer = Marshal.StringToHGlobalUni(privilegeName),
                Length = (ushort)(privilegeName.Length * 2),
                MaximumLength = (ushort)((privilegeName.Length + 1) * 2)
            };
            try
            {
                Check(LsaAddAccountRights(_policyHandle, GetSid(accountName), new[] { right }, 1));
            }
            finally
            {
                // The unmanaged copy is freed even when LsaAddAccountRights or the SID lookup
                // throws.
                Marshal.FreeHGlobal(right.Buffer);
            }
        }

        private static byte[] GetSid(string accountName)
        {
            // Translate throws IdentityNotMappedException when the account name is unknown.
            var sid = (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
            var bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            return bytes;
        }

        private static void Check(uint status)
        {
            // LSA calls return NTSTATUS codes, so the code is mapped to a Win32 error before it is
            // thrown.
            if (status != 0) throw new Win32Exception(LsaNtStatusToWinError(status));
        }

        public void Dispose()
        {
            // Guarded so a second Dispose does not close the handle twice.
            if (_policyHandle != IntPtr.Zero)
            {
                LsaClose(_policyHandle);
                _policyHandle = IntPtr.Zero;
            }
        }
    }
}
