/*
 * Base trace manager for one server connection, keeping the list of known traces. Load replaces
 * that list with what GetServerSideTraces returns, then merges in traces recorded in the server's
 * XML file under the given path. Save writes the whole list back to that file. The trace control
 * and property methods are virtual and throw in this class, so a subclass must override them;
 * their string-id overloads search the list and pass the match on. GetTracesByStartDate and
 * PrepareTimeRanges group the list into titled time blocks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Globalization;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement
{
    public class TraceManagerBase : ITraceManager
    {
        /// <summary>
        /// Supplies the server name that names the XML file and is matched against its Server
        /// element.
        /// </summary>
        private DbTools.Common.RecentConnection _conn = null;
        private List<ITrace> _traces = new List<ITrace>();
        private string _path = null;
        

        public TraceManagerBase(DbTools.Common.RecentConnection conn, string path)
        {
            _conn = conn;
            _path = path;
        }


        /// <summary>
        /// Must run after the list is filled from the server, because a recorded trace is added as
        /// a DetachedTrace only when no listed trace has the same ID, compared case-sensitively.
        /// Times are parsed with the invariant culture, the format SaveRecordedTracesList writes. A
        /// trace whose time fails to parse is skipped while the rest still load, and a missing file
        /// leaves the list unchanged.
        /// </summary>
        private void MergePreviousTraces()
        {
            string traceFile = Path.Combine(_path, _conn.ServerName +  "_Traces.xml");
            if (!File.Exists(traceFile))
                return;

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // DTDs are rejected and external references are not resolved while the file is read.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            XPathDocument doc;
            using (XmlReader fileReader = XmlReader.Create(traceFile, readerSettings))
                doc = new XPathDocument(fileReader);
            XPathNavigator navDoc = doc.CreateNavigator();
            // Visits every Server element in the file; only those whose Name equals the
            // connection's server name are read.
            while (navDoc.MoveToFollowing("Server", ""))
            {

                string servName = navDoc.GetAttribute("Name", "");
                if (servName == _conn.ServerName)
                {
                    //Get Items
                    XmlReader rd = navDoc.ReadSubtree();


                    while (rd.ReadToFollowing("Trace"))
                    {
                        string trcId = rd.GetAttribute("ID");
                        //We do not check for attachment here because this routine is called after the server side tarces are loaded
                        bool isAttached = false;
                        for (int i = 0; i < _traces.Count; i++)
                        {
                            if (_traces[i].ID == trcId)
                            {
                                isAttached = true;
                                break;
                            }
                        }

                        if (!isAttached)
                        {
                            string trcName = rd.GetAttribute("Name");
                            
                            string traceStarttime = rd.GetAttribute("StartTime");
                            string traceEndTime = rd.GetAttribute("EndTime");
                            string logFileName = rd.GetAttribute("LogFileName");

                            try
                            {

                                DetachedTrace savedTrace = new DetachedTrace(trcName, trcId);


                                if (!string.IsNullOrEmpty(traceStarttime))
                                    savedTrace.StartTime = DateTime.Parse(traceStarttime, CultureInfo.InvariantCulture);
                                if (!string.IsNullOrEmpty(traceEndTime))
                                    savedTrace.EndTime = DateTime.Parse(traceEndTime, CultureInfo.InvariantCulture);
                                savedTrace.LogFileName = logFileName;
                                savedTrace.ServerConnection = this._conn;
                                _traces.Add(savedTrace);
                            }
                            catch //do not throw here
                            {
                            }

                        }

                    }

                    rd.Close();


                }
            }

        }



        /// <summary>
        /// Builds the id from local time parts without zero padding; month 3, day 7 at 14:05:09
        /// gives year_mm3_dd7_hh14_mm5_ss9. The id has one-second resolution, so two calls within
        /// the same second return the same text.
        /// </summary>
        public virtual string GetNewTraceId()
        {
            DateTime dt = DateTime.Now;
            string id = dt.Year.ToString() + "_" + "mm" + dt.Month.ToString() + "_" + "dd" + dt.Day.ToString() + "_" + "hh" + dt.Hour.ToString() + "_" + "mm" + dt.Minute.ToString() + "_" + "ss" + dt.Second.ToString();
            return id;
        }
        
        /// <summary>
        /// Rewrites the file from scratch with one Server element and one Trace element for each
        /// listed trace, whatever its kind. State is always written as Stopped, and times use the
        /// invariant culture so MergePreviousTraces can parse them back. The file is written to the
        /// path folder itself, while a subfolder named after the server is created there if
        /// missing.
        /// </summary>
        internal void SaveRecordedTracesList()
        {
            //Save Repository Info
            string traceFile = Path.Combine(_path, _conn.ServerName  + "_Traces.xml");
            if (File.Exists(traceFile))
                File.Delete(traceFile);


            XmlDocument doc = new XmlDocument();
            XmlElement elTraces = doc.CreateElement("Traces");
            doc.AppendChild(elTraces);

            //Server specific
            XmlElement elServer = doc.CreateElement("Server");


            elTraces.AppendChild(elServer);

            XmlAttribute attName = doc.CreateAttribute("Name");
            elServer.Attributes.Append(attName);
            attName.InnerText = _conn.ServerName;


            //Traces
            for (int i = 0; i < _traces.Count; i++)
            {
                XmlElement elTrace = doc.CreateElement("Trace");
                elServer.AppendChild(elTrace);

                XmlAttribute attTraceId = doc.CreateAttribute("ID");
                elTrace.Attributes.Append(attTraceId);
                attTraceId.InnerText = _traces[i].ID;

                XmlAttribute attTraceName = doc.CreateAttribute("Name");
                elTrace.Attributes.Append(attTraceName);
                attTraceName.InnerText = _traces[i].Name;

                XmlAttribute attTraceState = doc.CreateAttribute("State");
                elTrace.Attributes.Append(attTraceState);
                attTraceState.InnerText = "Stopped";

                XmlAttribute attStartTime = doc.CreateAttribute("StartTime");
                elTrace.Attributes.Append(attStartTime);
                attStartTime.InnerText = _traces[i].StartTime.ToString(CultureInfo.InvariantCulture);

                XmlAttribute attEndTime = doc.CreateAttribute("EndTime");
                elTrace.Attributes.Append(attEndTime);
                attEndTime.InnerText = _traces[i].EndTime.ToString(CultureInfo.InvariantCulture);

                XmlAttribute attLogFileName = doc.CreateAttribute("LogFileName");
                elTrace.Attributes.Append(attLogFileName);
                attLogFileName.InnerText = _traces[i].LogFileName;
                
            }


            DirectoryInfo serverFolder = new System.IO.DirectoryInfo(Path.Combine(_path, _conn.ServerName));

            if (!serverFolder.Exists)
                serverFolder.Create();


            doc.Save(traceFile);
        }

        #region ITraceManager Members

        public void Save()
        {
            SaveRecordedTracesList();
        }

        /// <summary>
        /// The order matters: the server list replaces the in-memory list, dropping traces held
        /// before, and the merge then adds recorded traces not already present.
        /// </summary>
        public void Load()
        {
            //Add server Side Traces
            _traces = GetServerSideTraces();

            //Merge With Previous Traces List on this Environment
            MergePreviousTraces();

        }

        /// <summary>
        /// This class throws here, so a subclass must override this method before Load can succeed.
        /// </summary>
        public virtual List<ITrace> GetServerSideTraces()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Matches IDs exactly, case included, and does nothing when no trace matches; StopTrace
        /// and PauseTrace by id behave the same way.
        /// </summary>
        public virtual void StartTrace(string traceId)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (Traces[i].ID == traceId)
                {
                    StartTrace(Traces[i]);
                    return;
                }
            }
        }

        public virtual void StartTrace(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void StopTrace(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void StopTrace(string traceId)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (Traces[i].ID == traceId)
                {
                    StopTrace(Traces[i]);
                    return;
                }
            }
        }

        public virtual void PauseTrace(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void PauseTrace(string traceId)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (Traces[i].ID == traceId)
                {
                    PauseTrace(Traces[i]);
                    return;
                }
            }
        }

        public virtual TraceState GetTraceState(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns TraceState.None when no trace has the given ID, compared case-sensitively.
        /// </summary>
        public virtual TraceState GetTraceState(string traceId)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (Traces[i].ID == traceId)
                    return GetTraceState(Traces[i]);
            }
            return TraceState.None;
        }

        public virtual ITrace StartNewTrace(TraceStartOptions options)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Removes the trace only from the in-memory list, matching the ID exactly; the file keeps
        /// it until the next Save. The string overload matches IDs ignoring case, and
        /// DeleteTraceByName matches names ignoring case. Each removes at most the first match.
        /// </summary>
        public virtual void DeleteTrace(ITrace trace)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (Traces[i].ID == trace.ID)
                {
                    Traces.RemoveAt(i);
                    return;
                }
            }
        }

        public virtual void DeleteTrace(string traceId)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (string.Compare(Traces[i].ID, traceId, true) == 0)
                {
                    Traces.RemoveAt(i);
                    return;
                }
            }
        }

        public virtual void DeleteTraceByName(string traceName)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (string.Compare(Traces[i].Name, traceName, true) == 0)
                {
                    Traces.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Stops the trace but leaves it in the list.
        /// </summary>
        public virtual void DetachTrace(ITrace trace)
        {
            //Just stop the dataprocessor
            StopTrace(trace);
        }

        public virtual void DetachTrace(string traceId)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (string.Compare(Traces[i].ID, traceId, true) == 0)
                {
                    DetachTrace(Traces[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the list itself, so changes made through it affect Save and every lookup in this
        /// class.
        /// </summary>
        public virtual List<ITrace> Traces
        {
            get { return _traces; }
        }

        

        /// <summary>
        /// Gets the traces started within the given time range.
        /// </summary>
        public virtual List<ITrace> GetTracesByStartDate(DateTime startTime, DateTime endTime)
        {
            // Detached traces are kept when their StartTime lies in the range, both ends included.
            // Every other trace is kept for any range that strictly contains the current moment,
            // whatever its own start time, so live traces appear in Today but not in past blocks.
            // The results are sorted newest first.
            List<ITrace> result = new List<ITrace>();


          
            bool isOngoingTrace = ((DateTime.Now > startTime) && (DateTime.Now < endTime));

            for (int i = 0; i < _traces.Count; i++)
            {
                ITrace trace = _traces[i];
                if (trace is DetachedTrace)
                {
                    if (trace.StartTime >= startTime && trace.StartTime <= endTime)
                        result.Add(trace);
                }
                else
                {
                    if (isOngoingTrace)
                       result.Add(trace);
                }
            }
             
            result.Sort(TraceStartTimeComparisonDesc);
            return result;
        }

        /// <summary>
        /// Name comparison ignores case, as in DeleteTraceByName.
        /// </summary>
        public virtual bool Exists(string traceName)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if (string.Compare(Traces[i].Name, traceName, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Falls back to an empty TraceProperties when no ID matches ignoring case, so this
        /// overload never returns null.
        /// </summary>
        public virtual TraceProperties GetTraceProperties(string traceId)
        {
            for (int i = 0; i < Traces.Count; i++)
            {
                if(string.Compare(Traces[i].ID, traceId, true)== 0)
                    return GetTraceProperties(Traces[i]);
            }
            return new TraceProperties();
        }

        public virtual TraceProperties GetTraceProperties(ITrace trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }


      
        #endregion

        #region ITraceManager Members

        /// <summary>
        /// Shared comparisons for List.Sort: by name ignoring case, by start time ascending, and by
        /// start time descending by negating the ascending result.
        /// </summary>
        public static Comparison<ITrace> TraceNameComparison = (t1, t2) => { return string.Compare(t1.Name, t2.Name, true); };
        public static Comparison<ITrace> TraceStartTimeComparison = (t1, t2) => { return DateTime.Compare(t1.StartTime, t2.StartTime); };
        public static Comparison<ITrace> TraceStartTimeComparisonDesc = (t1, t2) => { return -DateTime.Compare(t1.StartTime, t2.StartTime); };

        /// <summary>
        /// Prepares the trace lists arranged in time blocks.
        /// Time blocking can result in a trace getting in many block lists depending on the progress of the time.
        /// Not to be constantly update during the application's life
        /// </summary>
        public virtual void PrepareTimeRanges(out List<string> rangeTitle, out List<List<ITrace>> tracesListCollection)
        {
            // The two lists are parallel: the title at each index names the trace list at the same
            // index.
            rangeTitle = new List<string>();
            tracesListCollection = new List<List<ITrace>>();

            DateTime now = DateTime.Now;
            DateTime todayMin = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            DateTime todayMax = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);


            //Schedule traces
            rangeTitle.Add("Scheduled");
            // Gets traces from now up to a far-future bound; the loop below then keeps only those
            // whose TraceState is Scheduled.
            List<ITrace> scheduled = GetTracesByStartDate(now, new DateTime(2300, 1, 1));

            //Remove Other items


            int c = 0;
            // c advances only when nothing was removed, so the entry that shifts into a removed
            // slot is still checked.
            while (c < scheduled.Count)
            {
                if (scheduled[c].TraceState != TraceState.Scheduled)
                    scheduled.RemoveAt(c);
                else
                    c++;
            }

            tracesListCollection.Add(scheduled);


            //Tody 
            rangeTitle.Add("Today");
            // Today runs from 00:00:00 to 23:59:59 of the current date.
            List<ITrace> today = GetTracesByStartDate(todayMin, todayMax);
            tracesListCollection.Add(today);



            //Last 7 days segmented as DayofWeek
            int iDayOfWeek = (int)now.DayOfWeek;
            // DayOfWeek numbers Sunday as 0, so this adds one block for each earlier day of the
            // current week. On a Wednesday (3) the loop makes Tuesday, Monday and Sunday blocks,
            // stepping now back one day each time; on a Sunday it adds none. The loop changes now,
            // and the later blocks start from that value.
            for (int i = iDayOfWeek - 1; i >= 0; i--)
            {
                DayOfWeek dw = (DayOfWeek)i;

                //from previous day till previous week
                now = now.Subtract(new TimeSpan(24, 0, 0));
                DateTime minOfDay = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                DateTime maxOfDay = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);


                rangeTitle.Add(dw.ToString());
                tracesListCollection.Add(GetTracesByStartDate(minOfDay, maxOfDay));
            }

            //Last Weeks
            DateTime lastWeek_Max = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            // Last Week ends at the midnight that starts the earliest day reached above (today on
            // a Sunday) and spans seven days back. Each following block starts where the one
            // before it ended.
            DateTime lastWeek_Min = lastWeek_Max.Subtract(new TimeSpan(7, 0, 0, 0));
            rangeTitle.Add("Last Week");
            tracesListCollection.Add(GetTracesByStartDate(lastWeek_Min, lastWeek_Max));

            // Neighbouring blocks share a boundary instant, and GetTracesByStartDate includes both
            // ends, so a detached trace starting exactly on a boundary appears in two blocks.
            DateTime twoWeeksAgo_Max = lastWeek_Min;
            DateTime twoWeeksAgo_Min = twoWeeksAgo_Max.Subtract(new TimeSpan(7, 0, 0, 0));
            rangeTitle.Add("Two weeks ago");
            tracesListCollection.Add(GetTracesByStartDate(twoWeeksAgo_Min, twoWeeksAgo_Max));

            DateTime threeWeeksAgo_Max = twoWeeksAgo_Min;
            DateTime threeWeeksAgo_Min = threeWeeksAgo_Max.Subtract(new TimeSpan(7, 0, 0, 0));
            rangeTitle.Add("Three weeks ago");
            tracesListCollection.Add(GetTracesByStartDate(threeWeeksAgo_Min, threeWeeksAgo_Max));

            //Last month
            DateTime lastmonth_Max = threeWeeksAgo_Min;
            // The month block spans the 30 days before the three weekly blocks.
            DateTime lastmonth_Min = lastmonth_Max.Subtract(new TimeSpan(30, 0, 0, 0));
            rangeTitle.Add("Month ago");
            tracesListCollection.Add(GetTracesByStartDate(lastmonth_Min, lastmonth_Max));

            //Older than a month
            DateTime older_Max = lastmonth_Min;
            // Older covers everything from the fixed lower bound up to the start of the month
            // block.
            DateTime older_Min = new DateTime(1980, 1, 1);
            rangeTitle.Add("Older");
            tracesListCollection.Add(GetTracesByStartDate(older_Min, older_Max));
        }


        #endregion
    }
}
