// Stand-in for the ESBasic library's managed-form interface: a form known by an ID.
namespace ESBasic.ObjectManagement.Forms
{
    public interface IManagedForm<TFormID>
    {
        TFormID FormID { get; }
    }
}
