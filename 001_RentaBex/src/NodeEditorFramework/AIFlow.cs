/*
 * Declares the "AIFlow" connection type: it carries no value (typeof(void)), is drawn magenta and
 * uses the standard in/out knob textures.
 */
using System;

using UnityEngine;


namespace NodeEditorFramework
{
    public class AIFlow : IConnectionTypeDeclaration
    {
        public AIFlow() { }
        public string Identifier { get { return "AIFlow"; } }
        public Type Type { get { return typeof(void); } }

        public Color Color { get { return Color.magenta; } }

        public string InKnobTex { get { return "Textures/In_Knob.png"; } }
        public string OutKnobTex { get { return "Textures/Out_Knob.png"; } }
    }
}
