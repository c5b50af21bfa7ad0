// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), with only the members
// SageTray calls: WshShell.CreateShortcut and the shortcut's TargetPath and Arguments, read from
// the shell link (.lnk) file itself.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        /// <summary>
        /// Read-only here, whereas the real IWshShortcut also lets TargetPath and Arguments be set
        /// and has Save, Description, WorkingDirectory and other members.
        /// </summary>
        string TargetPath { get; }
        string Arguments { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string sPathLink)
        {
            return new WshShortcut(sPathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        const int c_nHasLinkTargetIdList = 0x01;
        const int c_nHasLinkInfo = 0x02;
        const int c_nHasName = 0x04;
        const int c_nHasRelativePath = 0x08;
        const int c_nHasWorkingDir = 0x10;
        const int c_nHasArguments = 0x20;
        const int c_nIsUnicode = 0x80;

        public string TargetPath { get; private set; }
        public string Arguments { get; private set; }

        public WshShortcut(string sPathLink)
        {
            TargetPath = "";
            Arguments = "";
            if (!File.Exists(sPathLink))
                return;

            byte[] data = File.ReadAllBytes(sPathLink);
            int nFlags = BitConverter.ToInt32(data, 0x14);
            int nOffset = 0x4C;
            if ((nFlags & c_nHasLinkTargetIdList) != 0)
                nOffset += 2 + BitConverter.ToUInt16(data, nOffset);
            if ((nFlags & c_nHasLinkInfo) != 0)
            {
                int nLocalBasePath = BitConverter.ToInt32(data, nOffset + 16);
                int nEnd = Array.IndexOf(data, (byte)0, nOffset + nLocalBasePath);
                TargetPath = Encoding.Default.GetString(data, nOffset + nLocalBasePath, nEnd - nOffset - nLocalBasePath);
                nOffset += BitConverter.ToInt32(data, nOffset);
            }

            // The string data follow in a fixed order, each present only when its flag is set.
            bool bUnicode = (nFlags & c_nIsUnicode) != 0;
            foreach (int nFlag in new int[] { c_nHasName, c_nHasRelativePath, c_nHasWorkingDir, c_nHasArguments })
            {
                if ((nFlags & nFlag) == 0)
                    continue;
                int nChars = BitConverter.ToUInt16(data, nOffset);
                int nBytes = bUnicode ? nChars * 2 : nChars;
                string s = (bUnicode ? Encoding.Unicode : Encoding.Default).GetString(data, nOffset + 2, nBytes);
                if (nFlag == c_nHasArguments)
                    Arguments = s;
                nOffset += 2 + nBytes;
            }
        }
    }
}
