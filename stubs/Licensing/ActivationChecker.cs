// Stand-in for the activation check the connection monitor calls: never active, so the trial
// connection cap stays in force.
namespace Reporting
{
    public class ActivationChecker
    {
        public void Start()
        {
        }

        public bool IsActive()
        {
            return false;
        }
    }
}
