/*
 * Declares holder classes that each wrap one value, from a thread apartment state to a job or
 * connection state, alongside two enums with gaps in their numbering.
 */
namespace App.Messaging
{
    class OptionHolder
    {
        public OptionKind Option;
    }

    /// <summary>
    /// Values are explicit and sparse: 1 to 8, 20 to 23, 32 and 128. Value0 is declared last yet is
    /// still the default, and any other integer cast to this type has no name.
    /// </summary>
    enum OptionKind
    {
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value20 = 20,
        Value21 = 21,
        Value22 = 22,
        Value23 = 23,
        Value32 = 32,
        Value128 = 128,
        Value0 = 0
    }

    class LimitHolder
    {
        public LimitKind Limit;
    }

    /// <summary>
    /// Value0 to Value3 are numbered implicitly 0 to 3, then 32, 255 and 512 are set explicitly;
    /// the int underlying type holds 512.
    /// </summary>
    enum LimitKind
    {
        Value0,
        Value1,
        Value2,
        Value3,
        Value32 = 32,
        Value255 = 255,
        Value512 = 512
    }

    class WizardStepHolder
    {
        public WizardSteps Step;
    }

    class ApartmentHolder
    {
        public System.Threading.ApartmentState Apartment;
    }

    class UpdateStateHolder
    {
        public UpdateMgrStates UpdateState;
    }

    class CalcStatusHolder
    {
        public FolderItem.FICalcSts CalcStatus;
    }

    class DbRecordHolder
    {
        public ThreadedHostFile.HostFileCommand Record;
    }

    class CodeInfoHolder
    {
        public RegistryStore.RegistryMode2 Code;
    }

    class JobItemHolder
    {
        public Job Item;
    }

    class TargetHolder
    {
        public Connection.ConnectionState Target;
    }
}
