/*
 * Skeletal fuzzy-logic types: a module keeping variables in a string-keyed dictionary, and a set
 * holding a peak value whose default membership calculation returns 0.
 */
using System.Collections.Generic;

public class FuzzyModule {

    private Dictionary<string, FuzzyVariable> FuzzyVarables = new Dictionary<string, FuzzyVariable>();

}

public class FuzzySet {
    protected float m_DegreeOfMembership;
    protected float m_PeakValue;

    public FuzzySet(float peakValue) {
        m_DegreeOfMembership = 0;
        m_PeakValue = peakValue;
    }

    protected virtual float CalculateDegreeOfMembership() {
        return 0;
    }
}

public class FuzzyVariable {
}
