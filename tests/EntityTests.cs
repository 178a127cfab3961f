/*
 * Serializes an AppExe with one deployment and four tasks, each task of a different TaskBase
 * subtype, then reads it back with the dispatcher's SerializerOptions. The test checks that each
 * task comes back as its own derived type with its fields intact.
 */
using System.Linq;
using Gizmo.DAL.Entities;
using MessagePack;
using SharedLib;
using SharedLib.Dispatcher;
using Xunit;

namespace Tests
{
    public class EntityTests
    {
        [Fact]
        public void AppExe_WithDeploymentAndTasks_RoundTripsWithTheTasksOwnTypes()
        {
            var exe = new AppExe { Id = 5, ExecutablePath = @"C:\Games\game.exe" };
            exe.Deployments.Add(new AppExeDeployment { UseOrder = 1, Deployment = new Deployment { Id = 2, Source = @"\\server\game", Destination = @"C:\Games" } });
            // The UseOrder values 0 to 3 let the test sort the tasks back into a known order after
            // reading.
            exe.Tasks.Add(new AppExeTask { UseOrder = 0, IsEnabled = true, Activation = ActivationType.Executable, TaskBase = new TaskJunction { Name = "saves", SourceDirectory = @"D:\saves", DestinationDirectory = @"C:\Games\saves", Options = TaskJunctionOptionType.TerminatOnAppExit } });
            exe.Tasks.Add(new AppExeTask { UseOrder = 1, TaskBase = new TaskProcess { Name = "tool", FileName = "tool.exe", Arguments = "-q", ProcessOptions = TaskProcessOptionType.WaitForTermination } });
            exe.Tasks.Add(new AppExeTask { UseOrder = 2, TaskBase = new TaskScript { Name = "setup", ScriptType = 1, Data = "echo", ProcessOptions = TaskProcessOptionType.HideWindow } });
            exe.Tasks.Add(new AppExeTask { UseOrder = 3, TaskBase = new TaskNotification { Name = "notice", Title = "Hello", Message = "Have fun", NotificationOptions = TaskNotificationOptionType.StopOnClose } });

            // The same SerializerOptions are used in both directions, as the dispatcher uses them
            // on the wire.
            var read = MessagePackSerializer.Deserialize<AppExe>(MessagePackSerializer.Serialize(exe, MessageDispatcherBase.SerializerOptions), MessageDispatcherBase.SerializerOptions);

            Assert.Equal(@"\\server\game", read.Deployments.Single().Deployment.Source);
            var tasks = read.Tasks.OrderBy(task => task.UseOrder).Select(task => task.TaskBase).ToArray();
            // Assert.IsType demands the exact runtime type, so a task read back as its base type
            // or as another subtype fails here.
            var junction = Assert.IsType<TaskJunction>(tasks[0]);
            // Comparing tuples checks the three fields in one assertion.
            Assert.Equal((@"D:\saves", @"C:\Games\saves", TaskJunctionOptionType.TerminatOnAppExit), (junction.SourceDirectory, junction.DestinationDirectory, junction.Options));
            Assert.Equal(ActivationType.Executable, read.Tasks.First().Activation);
            var process = Assert.IsType<TaskProcess>(tasks[1]);
            Assert.Equal(("tool.exe", "-q", TaskProcessOptionType.WaitForTermination), (process.FileName, process.Arguments, process.ProcessOptions));
            var script = Assert.IsType<TaskScript>(tasks[2]);
            Assert.Equal((1, "echo", TaskProcessOptionType.HideWindow), (script.ScriptType, script.Data, script.ProcessOptions));
            var notification = Assert.IsType<TaskNotification>(tasks[3]);
            Assert.Equal(("notice", "Hello", "Have fun", TaskNotificationOptionType.StopOnClose), (notification.Name, notification.Title, notification.Message, notification.NotificationOptions));
        }
    }
}
