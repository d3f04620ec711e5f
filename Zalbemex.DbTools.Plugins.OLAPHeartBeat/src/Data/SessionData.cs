/*
 * Holds one session's identifier together with its CPU, read, write and memory figures. The
 * identifier-only constructor leaves every figure at zero, while the full constructor sets them
 * all at once.
 */
namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Data
{
    public class SessionData
    {
        #region Variables

        private int _spid = 0;
        private double _cpu = 0;
        private double _reads = 0;
        private double _writes = 0;
        private double _memory = 0;

        #endregion

        #region .ctor

        /// <summary>
        /// CPU, reads, writes and memory keep their zero initial values until set.
        /// </summary>
        public SessionData(int spid)
        {
            this._spid = spid;
        }

        public SessionData(int spid, double cpu, double reads, double writes, double memory)
        {
            this._spid = spid;
            this._cpu = cpu;
            this._reads = reads;
            this._writes = writes;
            this._memory = memory;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Settable after construction, so an instance is not tied to the spid it was created with.
        /// </summary>
        public int SessionSPID
        {
            get { return _spid; }
            set { _spid = value; }
        }

        public double CPU
        {
            get { return this._cpu; }
            set { this._cpu = value; }
        }

        public double Reads
        {
            get { return this._reads; }
            set { this._reads = value; }
        }

        public double Writes
        {
            get { return this._writes; }
            set { this._writes = value; }
        }

        #endregion
    }
}
