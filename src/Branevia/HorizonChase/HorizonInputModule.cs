/*
 * Runs the InControl input module's processing only while this component is active and enabled.
 */
using InControl;

namespace Branevia.HorizonChase {
    public class HorizonInputModule : InControlInputModule {

        public override void Process() {
            if (!isActiveAndEnabled) {
                return;
            }

            base.Process();
        }
    }
}
