// Test helper: the other instance of RenreRel. Mono keeps named mutexes inside one process,
// so this holds RenreRel's mutex and then runs RenreRel's own entry point in the same process.
// Usage: mono Busy.exe <path of RenreRel.exe> <RenreRel's arguments>
using System.Linq;
using System.Reflection;
using System.Threading;

class Busy
{
    static void Main(string[] args)
    {
        // Created owned, and the name must match RenreRel's, so RenreRel finds the mutex held.
        using (new Mutex(true, "{388AF7A8-7691-479E-A9E3-E4207BCA8298}"))
        {
            // Runs inside the using block, so the mutex stays held until RenreRel's entry point
            // returns.
            Assembly.LoadFrom(args[0]).EntryPoint.Invoke(null, new object[] { args.Skip(1).ToArray() });
        }
    }
}
