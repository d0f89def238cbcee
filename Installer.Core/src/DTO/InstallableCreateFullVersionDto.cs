namespace Installer.Core.DTO
{
    public class InstallableCreateFullVersionDto
    {
        public long Id { get; set; }
        public long InstallableId { get; set; }
        /// <summary>
        /// If true it will check for changes and prevent an empty package.
        /// </summary>
        public bool IfChanges { get; set; }
    }
}
