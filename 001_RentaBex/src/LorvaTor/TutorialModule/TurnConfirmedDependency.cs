namespace LorvaTor.TutorialModule
{
    /// <summary>
    /// Satisfied once a person has confirmed the turn (tile and meeple) after the step began.
    /// </summary>
    public class TurnConfirmedDependency : TutorialDependency
    {
        protected override void Initialize()
        {
            MonoSingleton<GenericEventManager>.Instance.AddListener<GAMEFLOW_STATE>(EGlobalEvent.GameFlowStepDone, OnGameFlowStepDone);
        }

        public override void Cease()
        {
            if (MonoSingleton<GenericEventManager>.IsInstantiated)
            {
                MonoSingleton<GenericEventManager>.Instance.RemoveListener<GAMEFLOW_STATE>(EGlobalEvent.GameFlowStepDone, OnGameFlowStepDone);
            }
        }

        private void OnGameFlowStepDone(GAMEFLOW_STATE aState)
        {
            if (aState == GAMEFLOW_STATE.CONFIRMTURN)
            {
                mIsSatisfied = true;
            }
        }
    }
}
