/*
 * A news item: Id, date, message text and a link Uri.
 */
using System;

namespace Installer.Core.DTO
{
    public class InstallerNewsDto
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public string Message { get; set; }
        public Uri Link { get; set; }
    }
}
