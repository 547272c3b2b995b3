/*
 * Describes one recognised command-line switch: its exact name and whether the following argument
 * is read as its value.
 */
namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParameter
    {
        private readonly string m_Name;
        private readonly bool m_HasValue;

        public string Name => m_Name;

        public bool HasValue => m_HasValue;

        public CommandLineParameter(string name, bool hasValue)
        {
            m_Name = name;
            m_HasValue = hasValue;
        }
    }
}
