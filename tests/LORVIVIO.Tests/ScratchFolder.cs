using System;
using System.IO;

namespace LORVIVIO.Tests
{
    /// <summary>
    /// Makes a folder empty for a test; afterwards removes what the test made and puts back
    /// whatever stood there before.
    /// </summary>
    public sealed class ScratchFolder : IDisposable
    {
        private readonly String m_Aside;
        private readonly String m_Created;

        public String Path { get; private set; }

        public ScratchFolder(String path)
        {
            this.Path = path;
            if (Directory.Exists(path))
            {
                this.m_Aside = path + ".aside-" + Guid.NewGuid();
                Directory.Move(path, this.m_Aside);
            }
            this.m_Created = path;
            for (String parent = System.IO.Path.GetDirectoryName(path); !Directory.Exists(parent); parent = System.IO.Path.GetDirectoryName(parent))
                this.m_Created = parent;
            Directory.CreateDirectory(path);
        }

        public void Dispose()
        {
            Directory.Delete(this.m_Created, true);
            if (null != this.m_Aside)
                Directory.Move(this.m_Aside, this.Path);
        }
    }
}
