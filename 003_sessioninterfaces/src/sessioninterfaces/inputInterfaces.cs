using System;
using System.Collections.Generic;

namespace sessioninterfaces
{
    public enum ELMSubProducts
    {
        /// <summary>
        /// This is the only member; default(ELMSubProducts) is 0, which names no member.
        /// </summary>
        spNLR = 71        
    }

    /// <summary>
    /// SessionStatus - all of the statuses that the session might have 
    /// </summary>
    public enum SessionStatus
    {        
        /// <summary>
        /// Implicit values 0 to 3 follow declaration order and rise with severity; inserting or
        /// reordering members changes the numbers.
        /// </summary>
        ssSuccess,
        ssWarning,
        ssError,
        ssFatalError
    }
	  
    /// <summary>
    /// The providers enumeration list
    /// </summary>
    public enum eSessionProvider
    {
        /// <summary>
        /// The value is undefined
        /// </summary>
        undefined = 0,

        /// <summary>
        /// The value for the Active Directory Change Reporter
        /// </summary>
        espADCR = 10,

        /// <summary>
        /// The value for the Group Policy Change Reporter
        /// </summary>
        espGPCR = 20,

        /// <summary>
        /// The value for the Exchange Change Reporter
        /// </summary>
        espECR = 30,

        /// <summary>
        /// The value for the File Servers Change Reporter
        /// </summary>
        espFSCR = 40,

        /// <summary>
        /// The value for the SQL Server Change Reporter
        /// </summary>
        espSQLCR = 60,

        /// <summary>
        /// The value for the Internal User Tracker
        /// </summary>
        espIUT = 50,

        /// <summary>
        /// The value for the Event Manager (was called VSS)
        /// </summary>
        espEventManager = 70,
                
        /// <summary>
        /// The value for the Password Expiration (NPC)
        /// </summary>
        espPen = 80,

        /// <summary>
        /// The value for the Virtual Machine Inspector (VMI)
        /// </summary>
        espVMI3 = 90
                
    }

    #region Interface .ISession

    /// <summary>
    /// Values skip 5 and 6; casting an integer from that gap gives an unnamed value, not an error.
    /// </summary>
    public enum ProviderParameterStyle
    {
        /// <summary>
        /// default arguments  -IncludePerformanceLogs and -CustomDB. 
        /// Will be used for child modules (IUT, Snapshot Module, Service, Shadow Copy, ESE Desktop)
        /// </summary>
        ppsDefault = 0,

        /// <summary>
        /// For Parent Modules: AD, ADLDS, Exchange, File Server, SQL Server, Policies
        /// </summary>
        ppsCompCollection = 1,

        /// <summary>
        /// For modules with logs and data collecting: Event Log, VSS, Password Expiration Notifier
        /// </summary>
        ppsCompCollectionLog = 2,

        /// <summary>
        /// private use,  for modules with files and without other mandatory arguments
        /// </summary>
        ppsDefaultHide = 3,

        /// <summary>
        /// For SQL Server Modules
        /// </summary>
        ppsCompCollectionSQL = 4,

        /// <summary>
        /// For ELM / NLR modules
        /// </summary>
        ppsCompCollectionELM = 7
    }

    /// <summary>
    /// This interface represents a collection of PC-session's changes 
    /// </summary>
    public interface IChangeReporterSession
    {
        /// <summary>
        /// Generates the session name, based on its date
        /// </summary>
        /// <returns>Session's name</returns>
        string Name { get; }

        /// <summary>
        /// The Session type
        /// </summary>
        eSessionProvider Provider { get; }

        /// <summary>
        /// Returns the session description
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Returns the status of a session
        /// </summary>
        /// <returns>Session status</returns>
        SessionStatus Status { get; set; }

        /// <summary>
        /// Returns the error text for this session
        /// </summary>
        /// <returns>Error text</returns>
        string ErrorText { get; }

        /// <summary>
        /// Returns the ManagedObject Type
        /// </summary>
        /// <returns>ManagedObject Type</returns>
        string ManagedObjectType { get; }

        /// <summary>
        /// Returns the session date and time
        /// </summary>
        DateTime DateTimeGenerated { get; }

        /// <summary>
        /// For new provier lists.
        /// Added for fake sessions and removing "ForestDump ..." for versions before 4.0
        /// </summary>
        ProviderParameterStyle ParameterStyle { get; }

        /// <summary>
        /// Typed as object, so each provider decides what it holds, and readers must cast it to
        /// that provider's own type.
        /// </summary>
        object ProviderInnerObject { get; set; }

    }


    /// <summary>
    /// Preempts the sessions for the process listed in the Data.config file
    /// </summary> 
    public interface IChangeReporterSessionProvider
    {
        /// <summary>
        /// Initiates the .session provider with the inputed parameters
        /// </summary>
        void Initialize(string strRepositaryPath, string strManagedObject, eSessionProvider pt);

        /// <summary>
        /// Deletes the inputed session
        /// </summary>
        /// <param name="repositoryPath">Repository path string</param>
        /// <param name="managedObject">The computer name string</param>
        ///<param name="session">Session that should be deleted</param>  
        void DeleteSession(string repositoryPath, string managedObject, IChangeReporterSession session);
        
        /// <summary>
        /// Returns the list of all .tlc sessions  
        /// </summary>            
        List<IChangeReporterSession> Sessions
        {
            // Get-only: callers cannot replace the list, but they can still change the list object
            // they get back.
            get;
        }

        /// <summary>
        /// Status of a provider:  - success / Warning / Error
        /// </summary>
        ProviderInitStatus Status
        {
            // Uses ProviderInitStatus, whose member order differs from SessionStatus.
            get;         
        }

    }
    #endregion ISessionProvider

    #region interface IChangeReporterSessionReportRunner

    /// <summary>
    /// rsRunning is 0, so an unset field of this type reads as running.
    /// </summary>
    public enum SessionReportRunnerStatus
    {
        /// <summary>
        /// The report is being generated now by the runner
        /// </summary>
        rsRunning,

        /// <summary>
        /// The report generation operation has been stopped prematurely
        /// </summary>
        rsStopped,

        /// <summary>
        /// The report generation operation has been completed
        /// </summary>
        rsCompleted,

        /// <summary>
        /// The report generation operation has failed
        /// </summary>
        rsFailed
    }
    
    /// <summary>
    /// Initialize takes both sessions, the output path, the time window and the provider inner
    /// data. Status and errorText report how Run ended.
    /// </summary>
    public interface IChangeReporterSessionReportRunner
    {
        /// <summary>
        /// Initializes the runner with the specified sessions and the path to the output file
        /// </summary>
        /// <param name="firstSession">The first session</param>
        /// <param name="secondSession">the second session</param>
        /// <param name="strReportFilePath">Path to newly created report file</param>
        /// <param name="fromInterval">Changes period parameter low bound</param>
        /// <param name="toInterval">Changes period parameter high bound</param>
        void Initialize(IChangeReporterSession firstSession, IChangeReporterSession secondSession, string strReportFilePath, DateTime fromInterval, DateTime toInterval, object providerInnerData);


        /// <summary>
        /// Runs the operation
        /// </summary>
        void Run();      
        
        /// <summary>
        /// Returns the error text that appeared while the report was being generated
        /// </summary>
        String errorText
        {
            get;
        }

        /// <summary>
        /// Returns the status of the report generating operation
        /// </summary>
        SessionReportRunnerStatus Status
        {
            get;
        }

        /// <summary>
        /// Stops the runner, in case it's currently running
        /// </summary>
        void Stop();
        
    } 

    /// <summary>
    /// Progress of the report that is being generated
    /// </summary>
    public interface IChangeReporterSessionReportRunnerProgressStatus
    {
        /// <summary>
        /// Returns the status of the running report
        /// </summary>
        SessionReportRunnerStatus RunningReportStatus
        {
            get;
        }

        /// <summary>
        /// Returns the percentage of the running report completed
        /// </summary>
        int RunningReportPercentStatus
        {
            // An int with no range enforced by this interface.
            get;
        }
    }
   #endregion IChangeReporterSessionReportRunner
    
    #region report type types

    /// <summary>
    /// Defines the possible types of report
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// Changes
        /// </summary>        
        Changes, 

        /// <summary>
        /// Faliture changes
        /// </summary>
        FailtureChanges, 

        /// <summary>
        /// Access
        /// </summary>
        Access, 

        /// <summary>
        /// Failed
        /// </summary>
        Failed,

        /// <summary>
        /// Failed Access
        /// </summary>
        AccessFailed,

        /// <summary>
        /// All Changes
        /// </summary>
        ChangesAll, 

        /// <summary>
        /// None
        /// </summary>
        None       
    }    
    #endregion


    /// <summary>
    /// ProviderInitStatus - all of the statuses that the provider initialization might have 
    /// </summary>
    public enum ProviderInitStatus
    {
        /// <summary>
        /// Here psError is 1 and psWarning is 2, so numeric order is not severity order as it is in
        /// SessionStatus. Map between the two by name, not by number.
        /// </summary>
        psSuccess,
        psError,        
        psWarning
    }

     

    #region Computer List Session

    /// <summary>
    /// Public interface used by the Computer list session  
    /// </summary>
    public interface IComputer
    {
        /// <summary>
        /// Name of the computer
        /// </summary> 
        string Name
        {
            get;
            set;
        }       

        /// <summary>
        /// Description of the computer
        /// </summary> 
        string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Status of the computer
        /// </summary> 
        SessionStatus Status
        {
            get;
            set;
        }

        /// <summary>
        /// Error text of the computer
        /// </summary> 
        string ErrorText
        {
            get;
            set; 
        }
 
        /// <summary>
        /// Path to dump of the computer
        /// </summary> 
        string PathDump
        {
            get;
            set;
        }


    }

    /// <summary>
    /// Public interface used by the Computer list session  
    /// </summary>
    public interface IComputerList
    {
        /// <summary>
        /// List computers
        /// </summary> 
        System.Collections.Generic.List<IComputer> ComputerList
        {
            // This has a setter, so the whole list can be swapped out, not only edited.
            get;
            set;
            
        }
    
        /// <summary>
        /// Selected Server
        /// </summary> 
        String SelectServer
        {
            get;
            set;
        }


        /// <summary>
        /// Selected dump
        /// </summary> 
        String SelectDump
        {
            get;
            set;
        }


        /// <summary>
        /// Path for managed object
        /// </summary> 
        String PathManagedObject
        {
            get;
            set;
        }

    }
    #endregion

   #region Change Reporter Provider Lic Info

    /// <summary>
    /// Interface for change reporter provider 
    /// </summary>
    public interface IChangeReporterProviderLicInfo
    {
        /// <summary>
        /// ProductCodes for provider's product
        /// </summary>
        string[] ProductCodes
        {
            get;
        }

        /// <summary>
        /// Return the product name by exact product code
        /// </summary>
        string ProductName
        {  
            get;
        }

        /// <summary>
        /// product code  
        /// </summary>
        int DB_productCode
        {
            // The numeric and string product codes are separate members; nothing here ties one to
            // the other.
            get;
        }
        
        /// <summary>
        /// product code  
        /// </summary>
        string ProductCode
        {
            get;
        }


        /// <summary>
        /// Getting db version
        /// </summary>
        int DBversion
        {
            get;
        }


        /// <summary>
        /// Getting lic info about product - WL or LORVERA
        /// </summary>
        object ExternalValue
        {
            get;
        }


        /// <summary>
        /// Getting db script name
        /// </summary>
        string DBScriptName
        {
            get;
        }
    }
   #endregion .IChangeReporterProviderLicInfo

    /// <summary>
    /// Canceled is 100, far above the others, so a test such as value &gt;= Commercial also accepts
    /// Canceled.
    /// </summary>
    public enum LicenseType
    {
        UnLicensed = 0,
        Free = 1,
        Commercial = 2,
        Enterprise = 3,
        Canceled = 100
    }


    public interface IScheduleTasksNames
    {
        string MiddlePart { get; }
        string OldTaskName { get; }
        string LongTaskNameSuffix { get; }
        ProviderParameterStyle providerParameterStyle
        {
            get;
        }
        eSessionProvider providerEnum
        {
            get;
        }




    }

    public interface IConsoleConfigurationSetup
    {
        void ProcessStoringConfiguration();

        void Remove();

        /// <summary>
        /// Write-only: the account name and password can be passed in but not read back through
        /// this interface.
        /// </summary>
        string Account_Name
        {
            set;
        }

        string Account_Password
        {
            set;
        }
    }

    /// <summary>
    /// Viewer is 0, so an unset value means Viewer.
    /// </summary>
    public enum ProductWorkingType
    {
        Viewer = 0,
        DataCollecting = 1,
        DBImporting = 2
    }



}
