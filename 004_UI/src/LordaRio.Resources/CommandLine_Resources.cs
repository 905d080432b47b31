using LordaRio.UI.Common;

namespace LordaRio.Resources
{
    public static class CommandLine
    {
        public static string AbnormalTerminationMessage
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/AbnormalTerminationMessage");
            }
        }

        public static string BadCombination
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/BadCombination");
            }
        }

        public static string CannotReplace
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/CannotReplace");
            }
        }

        public static string Error
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/Error");
            }
        }

        public static string FiBadFormat
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/FiBadFormat");
            }
        }

        public static string FileListWrongTypeMessage
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/FileListWrongTypeMessage");
            }
        }

        public static string ForceTimeBadFormat
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/ForceTimeBadFormat");
            }
        }

        public static string IndexingTimeMsg
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/IndexingTimeMsg");
            }
        }

        public static string InvalidSign
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/InvalidSign");
            }
        }

        public static string InvalideParametrDefaultValue
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/InvalideParametrDefaultValue");
            }
        }

        public static string InvalideParametrValue
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/InvalideParametrValue");
            }
        }

        public static string OfBadFormat
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/OfBadFormat");
            }
        }

        public static string ParametrNotSupport
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/ParametrNotSupport");
            }
        }

        public static string PressAnyKey
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/PressAnyKey");
            }
        }

        public static string PressEnter
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/PressEnter");
            }
        }

        public static string StartingIndexingMsg
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/StartingIndexingMsg");
            }
        }

        public static string UnknownArgument
        {
            get
            {
                return ProductManager.ReadResource(@"App/Strings/CommandLine/UnknownArgument");
            }
        }
    }
}
