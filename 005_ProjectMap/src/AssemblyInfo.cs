using System.Reflection;

namespace ProjectMap
{
    /// <summary>
    /// The title, version, copyright, company and description of the assembly that holds this class,
    /// read from its assembly attributes.
    /// </summary>
    public class AssemblyInfo
    {
        private readonly Assembly assembly = Assembly.GetExecutingAssembly();

        public string Title => assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;

        public string AssemblyVersion => assembly.GetName().Version.ToString();

        public string Copyright => assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;

        public string Company => assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;

        public string Description => assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
    }
}
