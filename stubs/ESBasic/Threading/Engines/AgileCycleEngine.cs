// Stand-in for the ESBasic library's AgileCycleEngine: a cycle engine whose work is the actor's
// EngineAction.
namespace ESBasic.Threading.Engines
{
    public interface IEngineActor
    {
        bool EngineAction();
    }

    public class AgileCycleEngine : BaseCycleEngine
    {
        private readonly IEngineActor actor;

        public AgileCycleEngine(IEngineActor actor)
        {
            this.actor = actor;
        }

        protected override bool DoDetect()
        {
            return this.actor.EngineAction();
        }
    }
}
