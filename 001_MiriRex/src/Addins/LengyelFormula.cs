/*
 * Evaluates an arithmetic expression string with + - * / and parentheses by turning it into
 * postfix form and running that through a stack of doubles. In that postfix form operands are
 * separated by spaces and operators are appended directly. calculate drives four stages in order:
 * FormatCheck rejects empty input and foreign characters, InitInput normalizes the text into
 * InputString and marks unary minus as '#', MakeLengyelFormatString builds the postfix string, and
 * CalculateLFormat evaluates it. Each stage runs in its own try block, so a failure comes back as
 * the matching public error text rather than an exception. For example "2+3*4" becomes "2 3 4*+"
 * and evaluates to "14".
 */
using System;
using System.Collections.Generic;

namespace MathAddin
{
    /*
        * This is a simple lengyel based C# implentation to solve
        * mathematical expressions. It supports additions, subtractions,
        * multiplications and divisions, so please only send such
        * expressions as string to the calculateInput method.
     */

    class LengyelFormula
    {
        /// <summary>
        /// Normalized expression written by InitInput and handed by calculate to
        /// MakeLengyelFormatString.
        /// </summary>
        private string InputString = "";
        /// <summary>
        /// The error texts are public so a caller can replace them, for example with translations,
        /// before calling calculate: 1 is used when InitInput fails, 2 when building the postfix
        /// string fails, 3 when evaluation fails, 4 for empty input and 5 for a disallowed
        /// character.
        /// </summary>
        public String errorMesages1 = "An error occured during the initialization";
        public String errorMesages2 = "An error occured during the initialization";
        public String errorMesages3 = "An error occured during evalutation the formula!";
        public String errorMesages4 = "Empty input string!";
        public String errorMesages5 = "Wrong input format!";
        /// <summary>
        /// Characters that end a number token while building the postfix string; digits, '.' and
        /// the unary marker '#' are not in it, so they stay inside number tokens.
        /// </summary>
        private const string constOperator = "()+-/*";

        /// <summary>
        /// Returns true with the result text in output, or false with an error text in output; the
        /// stages must run in this order because each one consumes what the previous one produced.
        /// </summary>
        public bool calculate(string input, ref string output)
        {
            string errorMsg = "";

            try
            {
                if (!FormatCheck(input, ref errorMsg))
                {
                    output = errorMsg;
                    return false;
                }
            }
            catch (Exception)
            {
                // A throw inside FormatCheck returns false without assigning output, so the
                // caller's string keeps whatever it held.
                return false;
            }

            try
            {
                // Input made only of spaces passes FormatCheck (it is not empty before the spaces
                // are removed) and then throws here on InputString[0], which is reported as
                // errorMesages1.
                InitInput(input);
            }
            catch (Exception)
            {
                output = errorMesages1;
                return false;
            }
            string lengyelFormat = "";

            try
            {
                lengyelFormat = MakeLengyelFormatString(InputString);
            }
            catch (Exception)
            {
                output = errorMesages2;
                return false;
            }

            try
            {
                output = CalculateLFormat(lengyelFormat);
            }
            catch (Exception)
            {
                output = errorMesages3;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Formats and checks the input string
        /// </summary>
        /// <param name="Input">The input expression in string format</param>
        private bool FormatCheck(string Input, ref string errorMSG)
        {
            // Checks only which characters appear, not their order or whether parentheses balance;
            // "2++" passes here, becomes "2+ +" in postfix, and fails in evaluation on an empty
            // stack, giving errorMesages3.
            string numberOperator = "0123456789.";
            string Operator = "*/+-()";
            string checkString = "";
            if (String.IsNullOrEmpty(Input))
            {
                errorMSG = errorMesages4;
                return false;
            }
            // Applies the same space, apostrophe and comma replacements as InitInput, so the check
            // sees the same characters that are later parsed.
            checkString = Input.Replace(" ", "");
            checkString = checkString.Replace("'", "");
            checkString = checkString.Replace(",", ".");
            for (int i = 0; i < checkString.Length; i++)
            {
                if (!(numberOperator.IndexOf(checkString[i]) >= 0 || Operator.IndexOf(checkString[i]) >= 0))
                {
                    errorMSG = errorMesages5;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the input string,
        /// and removes the whitespaces
        /// replaces the negativ operators (-) to another (#)
        /// </summary>
        /// <param name="Input">The input expression to calculate</param>
        private void InitInput(string Input)
        {
            // Spaces and apostrophes are dropped and a decimal comma becomes '.', so "1 000,5"
            // turns into "1000.5".
            InputString = Input;
            InputString = InputString.Replace(" ", ""); //space removed
            InputString = InputString.Replace(",", "."); //, changed to .
            InputString = InputString.Replace("'", ""); //' removed
            // A leading minus becomes a subtraction from zero, for example "-5+2" becomes "0-5+2",
            // so it needs no unary handling later.
            if (InputString[0] == '-')
            {
                InputString = '0' + InputString;
            }
            if (InputString.Length > 1)
            {
                char lastChar = InputString[0];
                InputString = (lastChar == '-') ? (InputString = '#' + InputString.Substring(1)) : InputString;

                // A '-' right after + - * / or '(' is unary and is replaced by '#', which later
                // parsing treats as part of the number; lastChar is read after the replacement, so
                // "5--2" becomes "5-#2" and "3*-2" becomes "3*#2".
                for (int i = 1; i < InputString.Length; i++)
                {
                    if (InputString[i] == '-')
                    {
                        switch (lastChar)
                        {
                            case '+':
                            case '-':
                            case '*':
                            case '/':
                            case '(':
                                InputString = InputString.Substring(0, i) + '#' + InputString.Substring(i + 1);
                                break;
                        }
                    }
                    lastChar = InputString[i];
                }
            }
        }

        // Rules: + -> op()+-*/ //opeartor are: ()+-/*
        //        - -> op()+-*/
        //        * -> op()+-/*
        //        / -> op()+-/*
        //
        //        # is the negativ character, and lake of the high priors, we handle it like
        //        as it was a number
        //        
        /// <summary>
        /// Creates the lengyel format of the input expression
        /// </summary>
        /// <param name="Input">The expression in string format, which will be handled</param>
        /// <returns>The input expression in lengyel format</returns>
        private string MakeLengyelFormatString(string Input)
        {
            // opStack is a string used as a stack with its top at the end; numbers gathered in
            // workString are written to LFormatString with a leading space, while operators are
            // written with no separator.
            string opStack = "";
            String LFormatString = "";
            string workString = "";
            string temp="";
            for (int i = 0; i < Input.Length; i++)
            {
                //checks if element is operator
                if (constOperator.IndexOf(Input[i]) > -1)
                {
                    // A pending number is flushed before any operator is handled, so operands stay
                    // in input order.
                    if (workString != "")
                    {
                        LFormatString += " " + workString;
                        workString = "";
                    }
                    // On ')', operators are emitted from the top down to the nearest '(' and that
                    // '(' is dropped; when no '(' is on the stack, nothing is emitted and the
                    // stack is left as it was.
                    if (Input[i] == ')')
                    {
                        temp = "";
                        for (int j = opStack.Length - 1; j > -1; j--)
                        {
                            if (opStack[j] == '(')
                            {
                                opStack = (j > 0) ? opStack.Substring(0, j) : "";
                                LFormatString += temp;
                                break;
                            }
                            else
                            {
                                temp += opStack[j];
                            }
                        }
                    }
                    else if (Input[i] == '(')
                    {
                        opStack += Input[i].ToString();
                    }
                    else // +, -, *, \
                    {
                        // A space stands for an empty stack.
                        char top = (opStack == "") ? ' ' : opStack[opStack.Length - 1];

                        // ( or empty
                        if (top == ' ' || top == '(')
                        {
                            opStack += Input[i].ToString();
                        }
                        // +,- operator
                        if (top == '+' || top == '-')
                        {
                            // A * or / goes above a + or -; another + or - emits only the top
                            // operator and replaces it, so "1-2+3" becomes "1 2- 3+" and evaluates
                            // left to right to 2.
                            if (Input[i] == '*' || Input[i] == '/')
                            {
                                opStack += Input[i];
                            }
                            else
                            {
                                LFormatString += opStack[opStack.Length - 1];
                                opStack = (opStack.Length > 1) ? opStack.Substring(0, opStack.Length - 1) + Input[i] : Input[i].ToString();
                            }
                        }
                        // high prior operator
                        if (top == '*' || top == '/')
                        {
                            // With * or / on top, operators are emitted from the top downward
                            // until '(' or, when the new operator is * or /, until a + or -; then
                            // the new operator is pushed. "2*3+4" becomes "2 3* 4+", which
                            // evaluates to 10.
                            temp = "";
                            for (int j = opStack.Length - 1; j > -1; j--)
                            {
                                if (opStack[j] == '(') break;
                                if ((Input[i] == '*' || Input[i] == '/') && (opStack[j] == '+' || opStack[j] == '-')) break;
                                temp += opStack[j];
                            }
                            LFormatString += temp;
                            // The emitted operators were taken contiguously from the end, so
                            // removing temp.Length characters drops exactly those.
                            opStack = opStack.Substring(0, opStack.Length - temp.Length) + Input[i];
                        }
                    }
                }
                else
                {
                    workString += Input[i];
                }
            }
            string lengyelformat = "";
            // Operators still on the stack are emitted from the top down.
            for (int i = opStack.Length - 1; i > -1; i--)
            {
                lengyelformat += opStack[i];
            }

            // The last number comes before the remaining operators; the leading space of the first
            // token is then removed.
            LFormatString += " " + workString + lengyelformat;
            LFormatString = (LFormatString[0] == ' ') ? LFormatString.Substring(1) : LFormatString;
            return LFormatString;
        }

        /// <summary>
        /// Calculates the expression in lengyel format
        /// </summary>
        /// <param name="Input">An expression in LBE format</param>
        /// <returns>The result of the calculated expression in string format</returns>
        private string CalculateLFormat(string Input)
        {
            // Numbers are pushed as they are read and each operator pops two values and pushes its
            // result; the final value on the stack is the answer.
            Stack<double> stack = new Stack<double>();
            // The appended space makes sure a trailing number is pushed, for example the single
            // number "5", which has no operator after it.
            string work = Input + " ";
            double d1, d2;

            string temp = "";

            for (int i = 0; i < work.Length; i++)
            {
                // Every character that is not a space or an operator, such as digits, '.' and '#',
                // goes into the current number token.
                if (work[i] != ' ' && work[i] != '+' && work[i] != '-' && work[i] != '*' && work[i] != '/')
                {
                    temp += work[i];
                    continue;
                }

                if (work[i] == ' ')
                {
                    if (temp != "")
                    {
                        stack.Push(Convert.ToDouble(temp.Replace('#', '-').Replace(",", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)));
                        temp = "";
                    }
                    continue;
                }
                else if (work[i] == '+' || work[i] == '-' || work[i] == '*' || work[i] == '/')
                {
                    // An operator written right after a number with no space, as in "4*", pushes
                    // that number first.
                    if (temp != "")
                    {
                        stack.Push(Convert.ToDouble(temp.Replace('#', '-').Replace(",", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)));
                        temp = "";
                    }
                }
                // The first value popped is the right operand, so '-' and '/' compute d2 - d1 and
                // d2 / d1; too few operands make Pop throw, which calculate reports as
                // errorMesages3, while division by zero yields infinity or NaN under double
                // arithmetic instead of throwing.
                d1 = stack.Pop();
                d2 = stack.Pop();

                switch (work[i])
                {
                    case '+':
                        d1 = d1 + d2;
                        break;
                    case '-':
                        d1 = d2 - d1;
                        break;
                    case '*':
                        d1 *= d2;
                        break;
                    case '/':
                        d1 = d2 / d1;
                        break;
                }
                stack.Push(d1);
            }
            // The result is formatted with the current culture, so its decimal separator can be a
            // comma.
            work = Convert.ToString(stack.Pop());
            return work;
        }
    }
}
