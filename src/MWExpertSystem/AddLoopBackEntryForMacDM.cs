/*
 * Runs the AddLoopbackEntryToHostFile.sh script that sits beside this assembly through a local
 * command executor and logs the outcome. The single static entry point builds the executor, runs
 * it with a time limit, reports any non-Ok state or exception through log4net, and cleans the
 * executor up in every case. Nothing is returned, so callers can't tell whether the script
 * succeeded.
 */
using System;
using System.IO;
using System.Reflection;
using Midalin.MW.OM.MWExpertSystem.Business.Automation;
using Midalin.MW.SCInterface.RmmAgent.Automation;
using log4net;


namespace MWExpertSystem
{
    public class AddLoopBackEntryForMacDM
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public static void AddLoopBack()
        {
            UXLocalCommandExecutor executor = new UXLocalCommandExecutor();
            try
            {
                // The script is located in the directory of the executing assembly, not the
                // process working directory, so it must be deployed next to this module.
                string moduleFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string file = Path.Combine(moduleFolder, "AddLoopbackEntryToHostFile.sh");

                executor.FileToExecute = file;
                // The limit is 60000 ms, i.e. 60 seconds.
                executor.TimeOutInMilliseconds = 60000;

                executor.Run();

                if (executor.ExecutionState != AutomationTaskState.Ok)
                {
                    logger.ErrorFormat("AddLoopBackEntryForMacDM ErrorCode: {0}", executor.ErrorCode);
                    logger.ErrorFormat("AddLoopBackEntryForMacDM ErrorMessage: {0}", executor.ErrorMessage);
                    logger.ErrorFormat("AddLoopBackEntryForMacDM ErrorDetail: {0}", executor.ErrorDetail);
                    logger.ErrorFormat("AddLoopBackEntryForMacDM TargetIP: {0}", executor.TargetIP);
                }
                else
                {
                    logger.Debug("AddLoopBackEntryForMacDM - AddLoopBack() Succeeded");
                }
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Method AddLoopBack has the error {0} for device with IP address {1}", e,
                                   executor.TargetIP);
            }
            finally
            {
                // Cleanup runs on success, on a non-Ok state and after an exception alike.
                executor.Cleanup();
            }
        }
    }
}
