/*
 * Supplies the unmanaged-memory helpers for the WinVerifyTrust call. The struct is laid out for
 * WINTRUST_FILE_INFO and may own an HGlobal copy of a subject GUID. UnmanagedPointer owns a raw
 * block and frees it with the routine that matches how it was allocated. Both release their memory
 * in Dispose, so callers wrap them in using blocks.
 */
using System;
using System.Runtime.InteropServices;

namespace Cyronor.Base.Tools
{
    internal struct WINTRUST_FILE_INFO: IDisposable
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;

        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // cbStruct must hold the struct's own marshalled size, as the Win32 structure expects.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;

            // Guid.Empty means no known subject: the pointer stays null and Dispose has nothing to
            // free.
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
                pgKnownSubject = IntPtr.Zero;

            hFile = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        void Dispose(bool disposing)
        {
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(this.pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(this.pgKnownSubject);
            }
        }
    }

    internal sealed class UnmanagedPointer : IDisposable
    {
        IntPtr m_ptr;
        private readonly AllocMethod _allocMethod;

        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            _allocMethod = method;
            m_ptr = ptr;
        }

        ~UnmanagedPointer()
        {
            Dispose(false);
        }

        /// <summary>
        /// The pointer is zeroed after freeing, so a second Dispose or the later finalizer does
        /// nothing. An AllocMethod other than the two handled here is never freed.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                if (AllocMethod.HGlobal == _allocMethod)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (AllocMethod.CoTaskMem == _allocMethod)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }

                m_ptr = IntPtr.Zero;
            }

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Hands out the raw address without transferring ownership; after Dispose it yields
        /// IntPtr.Zero.
        /// </summary>
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }
    }
}
