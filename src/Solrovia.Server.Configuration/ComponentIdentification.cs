namespace Solrovia.Server.Configuration
{
    /// <summary>
    /// Identifies the running server component; the host sets <see cref="Current"/>.
    /// </summary>
    public sealed class ComponentIdentification
    {
        /// <summary>
        /// Gets or sets the identification of this component.
        /// </summary>
        public static ComponentIdentification Current { get; set; } = new ComponentIdentification();

        /// <summary>
        /// Gets or sets the id of the system this component runs in.
        /// </summary>
        public int SystemId { get; set; }
    }
}
