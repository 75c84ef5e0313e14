/*
 * Runs five background jobs, each on its own thread that repeats a process run, raises a matching
 * event and then waits for that job's interval. start creates a job's thread only if the job is
 * not in runningProcesses; stop clears the job's keep flag, pulses the thread to end its wait
 * early and joins it briefly. Worker and stop synchronise on the same Thread object, locked by the
 * worker as Thread.CurrentThread and by stop through the dictionary entry. Intervals are in
 * milliseconds: P1 defaults to one second, the others to one hour.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using JallaNix.Processes;

namespace JallaNix
{
    public class SRSyncProcess
    {
        public delegate void P1Handler(object sender, CustomEventArgs ca);
        public delegate void P2Handler(object sender, CustomEventArgs ca);
        public delegate void P3Handler(object sender, CustomEventArgs ca);
        public delegate void P4Handler(object sender, CustomEventArgs ca);
        public delegate void P5Handler(object sender, CustomEventArgs ca);

        public event P1Handler P1;
        public event P2Handler P2;
        public event P3Handler P3;
        public event P4Handler P4;
        public event P5Handler P5;

        public enum Process {P1, P2, P3, P4, P5};

        /// <summary>
        /// Holds a thread only for jobs started and not yet stopped; start, stop and stopAll change
        /// it without a lock.
        /// </summary>
        Dictionary<Process, System.Threading.Thread> runningProcesses;

        /// <summary>
        /// Interval override passed to a start overload; reset to 0 at the end of every start call,
        /// so it applies to that call only.
        /// </summary>
        int timeout; 
        int timeoutP1 = 1000;
        int timeoutP2 = 1000 * 60 * 60;
        int timeoutP3 = 1000 * 60 * 60;
        int timeoutP4 = 1000 * 60 * 60;
        int timeoutP5 = 1000 * 60 * 60;

        /// <summary>
        /// Loop flags read by the worker threads and cleared by stop; a worker finishes after its
        /// current run once its flag is false.
        /// </summary>
        bool keepProcessP1;
        /// <summary>
        /// Filter passed to ProcessP2.run on every P2 iteration; only the three-argument start sets
        /// it.
        /// </summary>
        bool filtroTodos;
        bool keepProcessP2;
        bool keepProcessP3;
        bool keepProcessP4;
        bool keepProcessP5;
        
        /// <summary>
        /// Value is in seconds: 5 becomes 5000 ms. The worker uses it from its next wait on.
        /// </summary>
        public int TimeoutP1
        {
            set
            {
                timeoutP1 = value * 1000;                
            }
        }

        /// <summary>
        /// Value is in hours: 2 becomes 2 * 1000 * 60 * 60 = 7,200,000 ms. Values above 596 do not
        /// fit the int product.
        /// </summary>
        public int TimeoutP2
        {
            set
            {
                timeoutP2 = value * 1000 * 60 * 60;
            }
        }

        public int TimeoutP3
        {
            set
            {
                timeoutP3 = value * 1000 * 60 * 60;
            }
        }

        public int TimeoutP4
        {
            set
            {
                timeoutP4 = value * 1000 * 60 * 60;
            }
        }

        public int TimeoutP5
        {
            set
            {
                timeoutP5 = value * 1000 * 60 * 60;
            }
        }

        public SRSyncProcess()
        {
            runningProcesses = new Dictionary<Process, System.Threading.Thread>();
        }

        public  bool start(Process process, int timeout, bool todos)
        {
            this.timeout = timeout;
            // Stored before the running check in start(process), so a call for an already running
            // P2 still changes the filter its next run uses, while returning false.
            this.filtroTodos = todos;
            return start(process);
        }

        public bool start(Process process, int timeout)
        {
            this.timeout = timeout;
            return start(process);
        }

        /// <summary>
        /// Returns true only when a new thread was started; a job already in runningProcesses is
        /// left as is and false is returned.
        /// </summary>
        public bool start(Process process)
        {
            
            bool retorno = false;

            if (!runningProcesses.ContainsKey(process))
            {
                Thread t1 = null, t2 = null, t3 = null , t4 = null, t5 = null;

                switch (process)
                {
                    case Process.P1:
                        this.keepProcessP1 = true;
                        // A positive timeout replaces the stored interval: P1, P3 and P4 multiply
                        // it by 1000, P2 and P5 by 3,600,000, so 3 gives 3000 ms for P1 and
                        // 10,800,000 ms for P2. Zero or negative keeps the current value.
                        if (timeout > 0) timeoutP1 = timeout * 1000;
                        t1 = new System.Threading.Thread(new ThreadStart(this.ProcessP1));
                        t1.Start();
                        runningProcesses.Add(Process.P1, t1);
                        retorno = true;
                        break;

                    case Process.P2:
                        this.keepProcessP2 = true;
                        if (timeout > 0) timeoutP2 = timeout * 1000 * 60 * 60;
                        t2 = new System.Threading.Thread(new ThreadStart(this.ProcessP2));
                        t2.Start();
                        runningProcesses.Add(Process.P2, t2);
                        retorno = true;
                        break;

                    case Process.P3:
                        this.keepProcessP3 = true;
                        if (timeout > 0) timeoutP3 = timeout * 1000;
                        t3 = new System.Threading.Thread(new ThreadStart(this.ProcessP3));
                        t3.Start();
                        runningProcesses.Add(Process.P3, t3);
                        retorno = true;
                        break;

                    case Process.P4:
                        this.keepProcessP4 = true;
                        if (timeout > 0) timeoutP4 = timeout * 1000;
                        t4 = new System.Threading.Thread(new ThreadStart(this.ProcessP4));
                        t4.Start();
                        runningProcesses.Add(Process.P4, t4);
                        retorno = true;
                        break;

                    case Process.P5:
                        this.keepProcessP5 = true;
                        if (timeout > 0) timeoutP5 = timeout * 1000 * 60 * 60;
                        t5 = new System.Threading.Thread(new ThreadStart(this.ProcessP5));
                        t5.Start();
                        runningProcesses.Add(Process.P5, t5);
                        retorno = true;
                        break;

                }

            }
            timeout = 0;

            return retorno;
        }

        public  bool stop(Process process)
        {
            bool retorno = false;

            // Returns false for a job that is not running.
            if (runningProcesses.ContainsKey(process))
            {
                switch (process)
                {
                    case Process.P1:
                        // The flag is cleared before the pulse: a worker already waiting wakes and
                        // sees false, and one still inside run sees false before its next wait and
                        // skips it.
                        keepProcessP1 = false;
                        lock (runningProcesses[Process.P1]) Monitor.Pulse(runningProcesses[Process.P1]);
                        // Waits at most 5 seconds; the entry is removed even if the thread is
                        // still inside run, which then finishes that run and leaves the loop.
                        runningProcesses[Process.P1].Join(5000);
                        retorno = true;
                        runningProcesses.Remove(Process.P1);
                        break;

                    case Process.P2:
                        keepProcessP2 = false;
                        lock (runningProcesses[Process.P2]) Monitor.Pulse(runningProcesses[Process.P2]);
                        runningProcesses[Process.P2].Join(5000);
                        retorno = true;
                        runningProcesses.Remove(Process.P2);
                        break;

                    case Process.P3:
                        keepProcessP3 = false;
                        lock (runningProcesses[Process.P3]) Monitor.Pulse(runningProcesses[Process.P3]);
                        runningProcesses[Process.P3].Join(5000);
                        retorno = true;
                        runningProcesses.Remove(Process.P3);
                        break;

                    case Process.P4:
                        keepProcessP4 = false;
                        lock (runningProcesses[Process.P4]) Monitor.Pulse(runningProcesses[Process.P4]);
                        runningProcesses[Process.P4].Join(5000);
                        retorno = true;
                        runningProcesses.Remove(Process.P4);
                        break;

                    case Process.P5:
                        keepProcessP5 = false;
                        lock (runningProcesses[Process.P5]) Monitor.Pulse(runningProcesses[Process.P5]);
                        runningProcesses[Process.P5].Join(5000);
                        retorno = true;
                        runningProcesses.Remove(Process.P5);
                        break;
                }
            }
            
            return retorno;
        }

        void ProcessP1()
        {
            ProcessP1 process = new ProcessP1();

            // Each iteration runs the job, raises P1, then waits up to timeoutP1 or until stop
            // pulses this thread.
            while (keepProcessP1)
            {
                process.run();
                // Handlers run on this background thread, and the loop does not continue until
                // they return.
                this.P1?.Invoke(this, new CustomEventArgs(DateTime.Now.ToString()));
                // The flag is checked again under the lock so a stop that arrived during run does
                // not lead to a full-interval wait.
                lock (Thread.CurrentThread) if (keepProcessP1) Monitor.Wait(Thread.CurrentThread, timeoutP1);
            }
        }

        void ProcessP2()
        {
            ProcessP2 process = new ProcessP2();

            while (keepProcessP2)
            {
                process.run(filtroTodos);
                this.P2?.Invoke(this, new CustomEventArgs(DateTime.Now.ToString()));
                lock (Thread.CurrentThread) if (keepProcessP2) Monitor.Wait(Thread.CurrentThread, timeoutP2);
            }
        }

        /// <summary>
        /// Same cycle as ProcessP1, using P3's flag, event and interval.
        /// </summary>
        void ProcessP3()
        {
            ProcessP3 process = new ProcessP3();
            while (keepProcessP3)
            {
                process.run();
                this.P3?.Invoke(this, new CustomEventArgs(DateTime.Now.ToString()));
                lock (Thread.CurrentThread) if (keepProcessP3) Monitor.Wait(Thread.CurrentThread, timeoutP3);
            }
        }

        void ProcessP4()
        {
            ProcessP4 process = new ProcessP4();
            while (keepProcessP4)
            {
                process.run();
                this.P4?.Invoke(this, new CustomEventArgs(DateTime.Now.ToString()));
                lock (Thread.CurrentThread) if (keepProcessP4) Monitor.Wait(Thread.CurrentThread, timeoutP4);
            }
        }

        void ProcessP5()
        {
            ProcessP5 process = new ProcessP5();
            while (keepProcessP5)
            {
                process.run();
                this.P5?.Invoke(this, new CustomEventArgs(DateTime.Now.ToString()));
                lock (Thread.CurrentThread) if (keepProcessP5) Monitor.Wait(Thread.CurrentThread, timeoutP5);
            }
        }


        /// <summary>
        /// Aborts each thread and then waits without limit for it, ignoring any exception from
        /// either call so the rest are still handled; keep flags are left as they were.
        /// </summary>
        public void stopAll()
        {
            foreach (var item in runningProcesses)
            {
                try
                {
                    item.Value.Abort();
                    item.Value.Join();
                }
                catch(Exception)
                {

                }
               
            }
            // Cleared after the loop because changing the dictionary while enumerating it would
            // throw; afterwards every job can be started again.
            runningProcesses.Clear();
        }

    }

}
