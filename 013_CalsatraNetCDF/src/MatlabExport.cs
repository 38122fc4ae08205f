/*
 * Exports the variables of a NetCDF data set into a MATLAB .mat file on a thread-pool thread.
 * Callers set up include/exclude filters, subscribe to events, then call Start. OnRun walks the
 * source variables, converts each one that passes the filters into an ILNumerics array by element
 * type, and writes the file at the end unless Stop was called. Progress is reported
 * asynchronously, while completion, cancellation and errors are raised on the worker thread. A
 * shared lock makes runs of the same instance run one after another.
 */
using System;
using Calsatra.NetCDF.CF;
using Common.Logging;
using System.IO;
using System.Threading;
using ILNumerics;
using System.Linq;
using Calsatra.Core.Common;
using System.Collections.Generic;

namespace Calsatra.NetCDF
{
    public class MatlabExport
    {
        private readonly ILog log = LogManager.GetLogger(typeof(MatlabExport));

        private readonly object threadLock = new object();
        private readonly DataSet source;
        private readonly string destination;

        /// <summary>
        /// An empty include filter means every variable is a candidate; the exclude filter is
        /// applied afterwards and wins over the include filter.
        /// </summary>
        private readonly HashSet<string> includeFilter = new HashSet<string>();
        private readonly HashSet<string> excludeFilter = new HashSet<string>();

        /// <summary>Constructor for matlab exporter.</summary>
        /// <param name="source">Data set.</param>
        /// <param name="destination">Destination file.</param>
        public MatlabExport(DataSet source, string destination)
        {
            this.source = source;
            this.destination = destination;
        }

        /// <summary>Add variable name to the include filter.</summary>
        /// <param name="varname">Variable name</param>
        public void ForInclusion(string varname)
        {
            includeFilter.Add(varname);
        }

        /// <summary>Add variable name to the exclude filter.</summary>
        /// <param name="varname">Variable name</param>
        public void ForExclusion(string varname)
        {
            excludeFilter.Add(varname);
        }

        /// <summary>Start extraction.</summary>
        public void Start()
        {
            // The lock is held only while queuing the work item; because OnRun takes the same
            // lock, a second Start waits for the first run to finish.
            lock (threadLock)
            {
                log.DebugFormat("Start: {0}", destination);
                ThreadPool.QueueUserWorkItem(OnRun);
            }
        }
        
        /// <summary>
        /// Sets a flag that OnRun checks after each added variable; OnRun clears the flag when it
        /// starts, so it only takes effect during a run.
        /// </summary>
        public void Stop()
        {
            cancel = true;
        }
        bool cancel;

        public bool IsRunning
        {
            get { return isRunning; }
        }
        bool isRunning;

        public event EventHandler<System.ComponentModel.ProgressChangedEventArgs> OnProgress;

        /// <summary>
        /// Raises progress on a separate thread-pool item, so progress events may arrive in any
        /// order relative to each other and to the completion, cancel or error events.
        /// </summary>
        private void InvokeOnProgress(int percent)
        {
            var handler = OnProgress;
            if (handler != null)
                ThreadPool.QueueUserWorkItem(s => handler(this, new System.ComponentModel.ProgressChangedEventArgs(percent, null)));
        }

        public event EventHandler<EventArgs> OnCompleeted;

        /// <summary>
        /// Completion, cancellation and error handlers run synchronously on the export thread while
        /// the lock is still held.
        /// </summary>
        private void InvokeOnCompleeted()
        {
            var handler = OnCompleeted;
            if (handler != null)
                handler(this, new EventArgs());
        }

        public event EventHandler<System.ComponentModel.CancelEventArgs> OnCancelled;

        private void InvokeOnCancelled()
        {
            var handler = OnCancelled;
            if (handler != null)
                handler(this, new System.ComponentModel.CancelEventArgs());
        }

        public event EventHandler<ErrorEventArgs> OnError;

        private void InvokeOnError(Exception e)
        {
            var handler = OnError;
            if (handler != null)
                handler(this, new ErrorEventArgs(e));
        }

        /// <summary>
        /// Runs under the instance lock; isRunning stays true until the finally block, even when an
        /// exception is reported through OnError.
        /// </summary>
        private void OnRun(object state)
        {
            lock (threadLock)
            {
                isRunning = true;
                log.DebugFormat("OnRun: {0}", destination);
                cancel = false;
                try
                {
                    using (var matfile = new ILMatFile())
                    {
                        // Percent is computed against all source variables, not only those passing
                        // the filters; for example, with 4 variables the first exported one
                        // reports 25.
                        int nvars = source.Variables.Count;
                        int variablecount = 0;
                        foreach (var v in source.Variables)
                        {
                            log.DebugFormat("Accessing variable: {0}", v.Name);
                            
                            if ( includeFilter.Count == 0 || includeFilter.Contains(v.Name))
                            {
                                if( !excludeFilter.Contains(v.Name ) )
                                {
                                    log.DebugFormat("Adding variable: {0}", v.Name);

                                    AddArrayByType(v, matfile);
                                    variablecount++;
                                    InvokeOnProgress(100 * variablecount / nvars);

                                    // Cancellation is checked only after a variable has been
                                    // added; the file is then not written and OnCancelled is
                                    // raised instead.
                                    if (cancel)
                                        break;
                                }
                            }
                        }

                        if (!cancel)
                        {
                            matfile.Write(destination);
                            InvokeOnCompleeted();
                        }
                        else
                            InvokeOnCancelled();
                    }                        
                }
                catch (Exception e)
                {
                    // Exceptions from conversion or writing are logged and passed to OnError
                    // rather than rethrown.
                    log.DebugFormatEx(e, "OnRun : {0}", destination);
                    InvokeOnError(e);
                }
                finally
                {
                    isRunning = false;
                }
            }
        }

        /// <summary>
        /// Builds an array of type T from the variable's data, flattened with FlattenInverse and
        /// shaped by the variable's own shape.
        /// </summary>
        private ILArray<T> VarToArray<T>(Variable variable)
        {
            return ILMath.array<T>( variable.GetData().FlattenInverse<T>(),
                                variable.GetShape() ) as ILArray<T>;
        }

        /// <summary>
        /// Picks the conversion by the variable's element type; types not matched by any branch add
        /// nothing to the file and return 0.
        /// </summary>
        private int AddArrayByType(Variable variable, ILMatFile dest)
        {
            ILBaseArray output = null;

            // Datetime
            if (variable.TypeOfData.Equals(typeof(DateTime)))
            {
                // Convert to DATENUM format
                var values = variable.GetData().FlattenInverse<DateTime>().Select(x => (x - new DateTime(1, 1, 1)).TotalDays + 367).ToArray();
                var shape = variable.GetShape();

                // Datenum values are day counts where 0001-01-01 maps to 367; for example
                // 0001-01-02 gives 1 + 367 = 368.
                output = ILMath.array<double>(values, shape);
                dest.AddArray(output, variable.Name);
            }
            
            // Double
            if ( variable.TypeOfData.Equals( typeof( double ) ) )
            {
                output = VarToArray<double>(variable);
                dest.AddArray(output, variable.Name);
            }

            // Single
            if (variable.TypeOfData.Equals(typeof(float)))
            {
                output = VarToArray<float>(variable);
                dest.AddArray(output, variable.Name);
            }

            // Int32
            if (variable.TypeOfData.Equals(typeof(Int32)))
            {
                output = VarToArray<Int32>(variable);
                dest.AddArray(output, variable.Name);
            }

            // UInt32
            if (variable.TypeOfData.Equals(typeof(UInt32)))
            {
                output = VarToArray<UInt32>(variable);
                dest.AddArray(output, variable.Name);
            }

            // UInt8
            if (variable.TypeOfData.Equals(typeof(byte)))
            {
                output = VarToArray<byte>(variable);
                dest.AddArray(output, variable.Name);
            }

            // Int16
            if (variable.TypeOfData.Equals(typeof(Int16)))
            {
                output = VarToArray<Int16>(variable);
                dest.AddArray(output, variable.Name);
            }

            // UInt16
            if (variable.TypeOfData.Equals(typeof(UInt16)))
            {
                output = VarToArray<UInt16>(variable);
                dest.AddArray(output, variable.Name);
            }

            // Returns the element count of the last array added, or 0 when the type was not
            // handled.
            return output == null ? 0 : output.Size.NumberOfElements;
        }
    }
}
