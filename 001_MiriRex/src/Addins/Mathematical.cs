/*
 * Calculator action: evaluates the expression in the input parameter with LengyelFormula and
 * writes the result text to the registry under return_key, or an empty string when evaluation
 * fails, optionally showing the error text in a message box first.
 */
using System;
using System.Collections.Generic;

using LorleRen.MiriRex.MvInterface;
using System.Windows.Forms;
using MathAddin;

namespace LorleRen.MiriRex.Addins
{
    /// <summary>
    /// A simple calculator addin
    /// </summary>
    public class Mathematical : IAction
    {
        public void Run(Dictionary<string, object> inputParams)
        {
            string input = "";
            if (inputParams.ContainsKey("input"))
            {
                // A missing input leaves an empty string, which LengyelFormula rejects with its
                // empty-input message.
                input = inputParams["input"].ToString();
            }

            string returnKey = "";
            if (inputParams.ContainsKey("return_key"))
            {
                returnKey = inputParams["return_key"].ToString();
            }

            bool showWarnings = false;
            if (inputParams.ContainsKey("show_warnings"))
            {
                // Warnings are shown when show_warnings is "1" or, ignoring case, "true"; any
                // other value leaves them off.
                showWarnings = (inputParams["show_warnings"].ToString() == "1") ? true : false;
                if (!showWarnings)
                {
                    showWarnings = (inputParams["show_warnings"].ToString().ToLower() == "true") ? true : false;
                }
            }

            LengyelFormula lf = new LengyelFormula();
            // Translation keys are shifted against the field numbers: errorMessage1 serves both
            // initialization and conversion failures, errorMessage2 evaluation, errorMessage3
            // empty input and errorMessage4 wrong format; each default text is the fallback
            // argument.
            lf.errorMesages1 = GS.Translator.Translate("mathematical.errorMessage1", lf.errorMesages1).ToString();
            lf.errorMesages2 = lf.errorMesages1;
            lf.errorMesages3 = GS.Translator.Translate("mathematical.errorMessage2", lf.errorMesages3).ToString();
            lf.errorMesages4 = GS.Translator.Translate("mathematical.errorMessage3", lf.errorMesages4).ToString();
            lf.errorMesages5 = GS.Translator.Translate("mathematical.errorMessage4", lf.errorMesages5).ToString();
            string result = "";
            if (lf.calculate(input, ref result))
            {
                GS.RegistryHandler.Set(returnKey, result);
            }
            else
            {
                if (showWarnings)
                {
                    System.Windows.Forms.MessageBox.Show(result, "E R R O R", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                // On failure the return key is still written, with an empty string.
                GS.RegistryHandler.Set(returnKey, "");
            }

        }
    }
}
