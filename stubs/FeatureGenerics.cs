// Stand-in for the host program's shared feature library (FeatureGenerics): the message and unit
// texts the plug-in names, and the privileges object the host hands to a plug-in.
namespace FeatureGenerics
{
    public static class FeatureGenericStrings
    {
        public const string DataHandler_Error_FeatureDataIsInvalid = "The data of feature {0} is not valid.";
        public const string DataHandler_Error_LoadedDataIsNotValid = "The loaded data of feature {0} is not valid.";
        public const string DataHandler_Error_UnsupportedDataVersion = "Feature {0} cannot load data of version {1}.";
        public const string DataHandler_Error_WhileLoadingFeatureValues = "The values of feature {0} could not be loaded.";
        public const string Script_FeatureValueNotWithinRange = "{0} is not within range {1}.";
        public const string Validator_IncorrectModelProvided = "The model given is not a {0}.";
        public const string Validator_ViewModelIsNull = "No view model was given.";
        public const string Validator_ViewModelTypeIncorrect = "The view model of feature {0} has the wrong type.";
        public const string ViewModel_Minutes = "min";
        public const string ViewModel_Percentage = "%";
        public const string ViewModel_Seconds = "s";
    }

    public class PrivilegesData
    {
    }
}
