/*
 * Row of the Logs table; the context maps it but excludes it from migrations, so migrations never
 * create or change that table.
 */
namespace Installer.Client.Core.Installing.Data.Models.Entities
{
    public class Log
    {
        public int Id { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Level { get; set; }
        public string Exception { get; set; }
        public string RenderedMessage { get; set; }
        public string Properties { get; set; }
    }
}
