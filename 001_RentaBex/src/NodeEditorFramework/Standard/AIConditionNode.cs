namespace NodeEditorFramework.Standard
{
    /// <summary>
    /// Base for the branching nodes of the AI graph. An agent below RequiredLevel leaves through the
    /// level output; any other agent follows the output chosen by EvaluateForNextNode.
    /// </summary>
    [System.Serializable]
    public abstract class AIConditionNode : AIGraphNode
    {
        public EAILevel RequiredLevel = EAILevel.Easy;

        public abstract AIGraphNode EvaluateForNextNode();

        /// <summary>
        /// The output taken when the agent's level is below RequiredLevel.
        /// </summary>
        public virtual NodeOutput NotMeetRequiredLevelOutput()
        {
            return Outputs[0];
        }

        public override AIGraphNode GetNextNode()
        {
            AICanvas lCanvas = AICanvasProxy;
            if (lCanvas != null && lCanvas.AIAgent != null && lCanvas.AIAgent.AILevel < RequiredLevel)
            {
                return NotMeetRequiredLevelOutput().GetNodeAcrossConnection() as AIGraphNode;
            }
            return EvaluateForNextNode();
        }

        protected internal override void NodeGUI()
        {
        }
    }
}
