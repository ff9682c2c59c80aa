/*
 * Serializable bounds of one range branch, each end flagged inclusive or exclusive.
 */
using System;

namespace NodeEditorFramework.Standard {

    [Serializable]
    public class AIRangeConditionData {
        public float Min;
        public float Max;
        public bool MinInclusive; // [ means true, ] means false
        public bool MaxInclusive;
    }
}
