/*
 * Checks that DoNothingCommand returns Succeeded even when its command data, message and element
 * set are all null.
 */
using App.Folders;
using Autodesk.Revit.UI;
using Xunit;

namespace RevitLightingPlugin.Tests
{
    public class CommandTests
    {
        [Fact]
        public void DoNothingCommandSucceeds()
        {
            string message = null;
            Assert.Equal(Result.Succeeded, new DoNothingCommand().Execute(null, ref message, null));
        }
    }
}
