using System.Collections.Generic;

namespace BELMEVIODatasourceNeoCRM
{
    /// <summary>
    /// The distinct phone numbers of a record: empty values are not added.
    /// </summary>
    public class HashSetPhones : HashSet<string>
    {
        public new bool Add(string aPhone)
        {
            return !string.IsNullOrWhiteSpace(aPhone) && base.Add(aPhone.Trim());
        }
    }
}
