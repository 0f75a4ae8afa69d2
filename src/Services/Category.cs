/*
 * A category's identifier and display name, both settable strings.
 */
namespace Droid.PomodoroTimer.Services
{
    public class Category
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
