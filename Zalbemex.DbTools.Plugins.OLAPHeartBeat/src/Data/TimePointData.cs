/*
 * Holds the figures sampled at one moment: reads and writes, memory, CPU, hit and miss counts, and
 * the timestamp in two forms, Time and LocalTime. The constructor sets only reads, writes and both
 * times; the other figures start at zero and are filled through their setters.
 */
namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Data
{
    using System;

    public class TimePointData
    {
        private double _reads;
        private double _writes;
        private double _memory;
        private double _cpu;
        private int _hits = 0;
        private int _misses = 0;
        /// <summary>
        /// DateTime.MinValue remains in both times when the parameterless constructor is used and
        /// no setter is called.
        /// </summary>
        private DateTime _time = DateTime.MinValue;
        private DateTime _localTime = DateTime.MinValue;
        #region .ctor

        /// <summary>
        /// Every figure is zero and both times are DateTime.MinValue until the setters are used.
        /// </summary>
        public TimePointData()
        {
        }

        /// <summary>
        /// Memory, CPU, hits and misses stay at zero here.
        /// </summary>
        public TimePointData(DateTime dt,DateTime localTime, double reads, double writes)
        {
            this._time = dt;
            this._localTime = localTime;
            this._reads = reads;
            this._writes = writes;
        }

        #endregion

        #region Properties

        public double Reads
        {
            get{return this._reads;}
            set{this._reads=value;}
        }

        public double Writes
        {
            get{return this._writes;}
            set{this._writes=value;}
        }

        public DateTime Time
        {
            get{return this._time;}
            set{this._time=value;}
        }

        public DateTime LocalTime
        {
            get { return this._localTime; }
            set { this._localTime = value; }
        }

        public double Memory
        {
            get { return this._memory; }
            set { this._memory = value; }
        }

        public double CPU
        {
            get { return this._cpu; }
            set { this._cpu = value; }
        }

        public int Hits
        {
            get { return _hits; }
            set { _hits = value; }
        }

        public int Misses
        {
            get { return _misses; }
            set { _misses = value; }
        }

        #endregion
    }

}
