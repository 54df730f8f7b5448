/*
 * Declares Schedule as a public class that has no members.
 */
namespace Prirarix.Classes
{
    public class Schedule
    {
    }
}
