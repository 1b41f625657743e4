// Stands in for the WiX DTF library's CustomActionData: the data a deferred custom action is given,
// "KEY=value;KEY2=value2", where ";;" stands for a literal ';' inside a value.
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Deployment.WindowsInstaller
{
    public sealed class CustomActionData
    {
        private readonly Dictionary<string, string> _data = new Dictionary<string, string>();

        public CustomActionData()
        {
        }

        public CustomActionData(string keyValueList)
        {
            if (string.IsNullOrEmpty(keyValueList))
                return;

            var item = new StringBuilder();
            for (int i = 0; i <= keyValueList.Length; i++)
            {
                if (i < keyValueList.Length && keyValueList[i] == ';' && i + 1 < keyValueList.Length && keyValueList[i + 1] == ';')
                {
                    item.Append(';');
                    i++;
                }
                else if (i == keyValueList.Length || keyValueList[i] == ';')
                {
                    Add(item.ToString());
                    item.Clear();
                }
                else
                {
                    item.Append(keyValueList[i]);
                }
            }
        }

        private void Add(string item)
        {
            int equals = item.IndexOf('=');
            if (equals > 0)
                _data[item.Substring(0, equals)] = item.Substring(equals + 1);
        }

        /// <summary>The value of <paramref name="key"/>; a key the data lacks throws KeyNotFoundException.</summary>
        public string this[string key]
        {
            get { return _data[key]; }
            set { _data[key] = value; }
        }
    }
}
