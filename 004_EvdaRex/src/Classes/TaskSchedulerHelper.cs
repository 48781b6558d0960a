using Microsoft.Win32.TaskScheduler;

namespace EvdaRex.Classes
{
    /// <summary>
    /// Registers tasks in the root folder of the local Task Scheduler.
    /// </summary>
    public class TaskSchedulerHelper
    {
        public static void CreateDailyTask(string TaskName, string TaskDescription, string ExePath)
        {
            using (TaskService service = new TaskService())
            {
                TaskDefinition task = service.NewTask();
                task.RegistrationInfo.Description = TaskDescription;
                // A DailyTrigger starts now and repeats every day at this time. RegisterTaskDefinition
                // replaces any task already registered under the same name.
                task.Triggers.Add(new DailyTrigger());
                task.Actions.Add(new ExecAction(ExePath, null, null));
                service.RootFolder.RegisterTaskDefinition(TaskName, task);
            }
        }
    }
}
