using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SageTray
{
    /// <summary>
    /// Reads the COFF file header of an assembly file: its time stamp is the build time.
    /// </summary>
    class PeHeaderReader
    {
        private DateTime m_timeStamp;

        public DateTime TimeStamp
        {
            get { return m_timeStamp; }
        }

        public PeHeaderReader(string sFilename)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(sFilename)))
            {
                // e_lfanew at 0x3C points at "PE\0\0", then Machine (2), NumberOfSections (2),
                // TimeDateStamp (4, seconds since 1970 UTC).
                reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
                int nPeOffset = reader.ReadInt32();
                reader.BaseStream.Seek(nPeOffset + 8, SeekOrigin.Begin);
                uint nSeconds = reader.ReadUInt32();
                m_timeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(nSeconds).ToLocalTime();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PeHeaderReader GetCallingAssemblyHeader()
        {
            return new PeHeaderReader(Assembly.GetCallingAssembly().Location);
        }
    }
}
