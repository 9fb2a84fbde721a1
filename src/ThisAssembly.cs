namespace LorneTro
{
    /// <summary>
    /// Facts about this assembly.
    /// </summary>
    internal static class ThisAssembly
    {
        /// <summary>
        /// The assembly version, such as "5.3.167.0".
        /// </summary>
        public static readonly string AssemblyVersion = typeof(ThisAssembly).Assembly.GetName().Version.ToString();
    }
}
