using DefLogs;
using System.Linq;
using System.Reflection;

namespace DNA.PostBuild
{
    public static class CustomPostBuild
    {
        /// <summary>
        /// Runs every static method of the assembly at assemblyPath marked [PostBuildExecute]; a
        /// method that takes one string is handed argument.
        /// </summary>
        public static void ExecutePostBuildMethods(string assemblyPath, string argument)
        {
            var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var methods = Assembly.LoadFrom(assemblyPath).GetTypes()
                .SelectMany(t => t.GetMethods(flags))
                .Where(m => m.GetCustomAttribute<PostBuildExecute>() != null);
            foreach (var method in methods)
            {
                Log.O($"Running Post Build Method ^4{method.DeclaringType.FullName}.{method.Name}^");
                method.Invoke(null, method.GetParameters().Length == 1 ? new object[] { argument } : null);
            }
        }
    }
}
