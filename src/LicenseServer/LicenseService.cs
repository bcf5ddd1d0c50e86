/*
 * Windows service host for the license server. OnStart starts the HTTP server on its own thread,
 * on the port from settings.xml or 5555 by default. It then schedules RetreiveLicenseJob through
 * Quartz to run at once and every 24 hours after. OnStop shuts the scheduler down, stops the
 * server and waits until the server reports Stopped. OnStop obtains the scheduler through a new
 * StdSchedulerFactory, which returns the already started default scheduler from Quartz's
 * repository.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Quartz;
using Quartz.Impl;
using System.Windows;
using System.Windows.Forms;

using LicenseServer.HTTPServer;
using LicenseServer.Hardware;
using System.Xml;




namespace LicenseServer
{
    public class LicenseService : System.ServiceProcess.ServiceBase
    {
        private IContainer components;

        private NotifyIcon notifyIcon1;

        /// <summary>
        /// volatile because the service control thread writes these fields and OnStop reads them.
        /// </summary>
        public volatile Server httpserver;
        public volatile Thread httpserverThread;

        
        /// <summary>
        /// Set to true once CreateHttpServer returns, whether or not the server started, because
        /// that method catches its own errors.
        /// </summary>
        public bool isActive = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseService));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            // 
            // Service1
            // 
            this.ServiceName = "Service1";

        }
        public LicenseService()
        {
            InitializeComponent();

            // Goes through LogClass.WriteToEventLog.
            Log("OnCreate");
        }

        static void Main()
        {
            // ServiceBase.Run blocks until the service stops. It works only when the service
            // control manager starts the process.
            ServiceBase.Run(new LicenseService());
        }


        public void Log(string log)
        {
            LogClass.WriteToEventLog(this, "LicenseService", "LicenseServiceLog", log);
        }


    

        ///------========== TASKMANAGER ==========------
        
        public static void CreateTaskManager()
        {
            try
            {
                ISchedulerFactory schedFact = new StdSchedulerFactory();


                // get a scheduler, start the schedular before triggers or anything else
                IScheduler sched = schedFact.GetScheduler().Result;
                // Start and the later ScheduleJob return tasks that are not awaited. Failures
                // inside those tasks do not reach the catch below.
                sched.Start();

                // A simple trigger with no start time fires immediately, then repeats every 24
                // hours.
                IJobDetail job = JobBuilder.Create<RetreiveLicenseJob>()
                    .WithIdentity("job1", "group1")
                    .Build();

                // repeat the job every 24 hours
                ITrigger trigger = TriggerBuilder.Create()
                  .WithIdentity("trigger1", "group1")
                  .WithSimpleSchedule(x => x
                      .WithIntervalInHours(24)
                          .RepeatForever())
                  .Build();

                //// Tell quartz to schedule the job using our trigger
                sched.ScheduleJob(job, trigger);
            }
            catch(Exception ex)
            {
                
            }
        }


        protected override void OnStart(string[] args)
        {
            // обработка события при запуске службы
            GALVOTOConfigurator.Class_Log.Instance.Debug("OnStart->CreateHttpServer->begin");
            // The server is created before the scheduler starts, so the first job run can find the
            // server already created.
            CreateHttpServer();
            GALVOTOConfigurator.Class_Log.Instance.Debug("OnStart->CreateHttpServer->end");
            isActive = true;
            GALVOTOConfigurator.Class_Log.Instance.Debug("OnStart->CreateTaskManager->begin");
            CreateTaskManager();
            GALVOTOConfigurator.Class_Log.Instance.Debug("OnStart->CreateTaskManager->end");
            notifyIcon1.Visible = true;
            GALVOTOConfigurator.Class_Log.Instance.Debug("OnStart->end");

        }

        private int GetServerPort()
        {
            try
            {

                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(DiskUtils.GetCurrentDirectory() + @"\settings.xml");

                // Reads the port attribute of the root element, node 1 after the XML declaration.
                // A missing file, a missing attribute or a non-numeric value all fall back to
                // 5555.
                return int.Parse(xml.ChildNodes[1].Attributes["port"].Value);
            }
            catch (Exception ex)
            {
                Log(string.Format("GetServerPortGetServerPort->error->{0}", ex.Message));
                return 5555;
            }
        }

        private void CreateHttpServer()
        {
            // With 4 cores this caps both worker and I/O threads at 16. The cap never falls below
            // the processor count, so SetMaxThreads accepts it.
            int threads = Environment.ProcessorCount * 4;
            ThreadPool.SetMaxThreads(threads, threads);
            ThreadPool.SetMinThreads(2, 2);

            try
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("CreateHttpServer->httpserver->begin");
                httpserver = new Server(GetServerPort(), this);
                GALVOTOConfigurator.Class_Log.Instance.Debug("CreateHttpServer->httpserver->end");
                GALVOTOConfigurator.Class_Log.Instance.Debug("CreateHttpServer->httpserverThread->begin");
                // Proccess runs on a dedicated thread, which is a foreground thread by default. If
                // construction fails, httpserver stays null and the error is only logged.
                httpserverThread = new Thread(httpserver.Proccess);
                httpserverThread.Start();
                GALVOTOConfigurator.Class_Log.Instance.Debug("CreateHttpServer->httpserverThread->end");
            }
            catch(Exception ex)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("CreateHttpServer->error->" + ex.Message);
            }
        }

        /// <summary>
        /// Kills every process with the given name except the current one. A failure on one process
        /// is logged and the loop moves on to the next.
        /// </summary>
        public static void KillProccesssByName(string proccessName)
        {
            try
            {
                Process[] pList = Process.GetProcessesByName(proccessName);
                foreach (Process p in pList)
                {
                    Process current = Process.GetCurrentProcess();
                    if (p.Id != current.Id)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch (Exception ex)
                        {
                            GALVOTOConfigurator.Class_Log.Instance.Debug("KillProccesssByName->" + p.Id + "->error->" + ex.Message);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("KillProccesssByName->error->" + ex.Message);
            }
        }



        protected override void OnStop()
        {
            GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->begin");

            // обработка события при останове службы
            try
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->ISchedulerFactory->begin");
                ISchedulerFactory schedFact = new StdSchedulerFactory();
                IScheduler sched = schedFact.GetScheduler().Result;
                sched.Shutdown(false);
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->ISchedulerFactory->end");
            }
            catch(Exception ex)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->error->" + ex.Message);
            }
            try
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->httpserver.RequestStop->begin");
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->httpserver.RequestStop->end");
            }
            catch (Exception ex)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->httpserver.RequestStop->error->" + Convert.ToBase64String(Encoding.UTF8.GetBytes(ex.Message)));
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->httpserver.RequestStop->StackTrace->" + ex.StackTrace);
            }
            try
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->httpserverThread->begin");
                // RequestStop and Listener.Stop come first, then Stopped is polled once a second
                // with no timeout. OnStop returns only after the server reports it has stopped. If
                // httpserver is null, the resulting exception is logged instead.
                httpserver.RequestStop();
                httpserver.Listener.Stop();
                while(!httpserver.Stopped)
                {
                    Thread.Sleep(1000);
                }
                // Clearing the reference lets a later OnStart create a fresh server.
                httpserver = null;
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->httpserverThread->end");
            }
            catch (Exception ex)
            {
                Log("OnStop->error->" + ex.Message);
                GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->error->" + ex.Message);
            }

            GALVOTOConfigurator.Class_Log.Instance.Debug("OnStop->end");
        }

        protected override void OnContinue()
        {
            //log application this event. 
            Log("OnContinue");
            GALVOTOConfigurator.Class_Log.Instance.Debug("OnContinue");
        }
    }
}
