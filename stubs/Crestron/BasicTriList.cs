// Stand-in for Crestron's SDK (the control system's host library, served by no registry here): a
// touch panel that keeps what is written to its joins, so the example and a test can read what it shows.
using System.Collections.Generic;

namespace Crestron.SimplSharpPro.DeviceSupport
{
    public class BasicTriList
    {
        public readonly Joins<BoolInputSig> BooleanInput = new Joins<BoolInputSig>();
        public readonly Joins<StringInputSig> StringInput = new Joins<StringInputSig>();
    }

    public class Joins<T> where T : new()
    {
        private readonly Dictionary<uint, T> _sigs = new Dictionary<uint, T>();

        public T this[uint join]
        {
            get
            {
                lock (_sigs)
                {
                    if (!_sigs.TryGetValue(join, out T sig))
                        _sigs[join] = sig = new T();
                    return sig;
                }
            }
        }
    }

    public class BoolInputSig
    {
        public bool BoolValue { get; set; }
    }

    public class StringInputSig
    {
        public string StringValue { get; set; } = string.Empty;
    }
}
