// Stand-in for the TechHub agent's plug-in framework (attributes and agent interface). The agent
// itself can't be had here; the example host does its part.

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Marks the class that the agent loads as a plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginAttribute"/> class.
        /// </summary>
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// The plug-in's id.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The plug-in's display name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The plug-in's version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// What the plug-in does.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Marks the method that the agent invokes to run a diagnostic.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DiagnosticMethodAttribute : Attribute
    {
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The agent that hosts a plug-in; handed to the plug-in's constructor.
    /// </summary>
    public interface IAgent
    {
    }
}
