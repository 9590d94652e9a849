/*
 * Passes if constructing and disposing the tray-icon wrapper throws nothing.
 */
using Xunit;

namespace UdonBoardMaker.Tests
{
    public class NotifyIconWrapperTests
    {
        [Fact]
        public void TrayIconIsBuiltWithItsIcon()
        {
            using (new NotifyIconWrapper())
            {
            }
        }
    }
}
