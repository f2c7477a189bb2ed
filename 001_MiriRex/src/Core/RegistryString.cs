using System;

namespace LorleRen.MiriRex.Core
{
    public class RegistryString
    { 
        private string str;
        public RegistryString(string s)
        {
            str = s;
        }
        public static implicit operator string(RegistryString d)
        {
            return Eval(d.str);
        }
        public override string ToString()
        {
            return Eval(str);
        }
        public static string Eval(string expr)
        {
            string _ocrsStr = expr;
            if ((expr != null) && (Program.globalState != null))
            {
                int i = -1;
                while ((i = _ocrsStr.LastIndexOf("$[")) != -1)
                {
                    if ((i == 0) && (_ocrsStr[i] != '\\'))
                    {
                        int j = _ocrsStr.Substring(i + 2).IndexOf("]");
                        if (j > 0)
                        {
                            if (Program.globalState[_ocrsStr.Substring(i + 2, j)] != null)
                                _ocrsStr = _ocrsStr.Substring(0, i) + Program.globalState[_ocrsStr.Substring(i + 2, j)] + _ocrsStr.Substring(i + 3 + j);
                            else
                                _ocrsStr = _ocrsStr.Substring(0, i) + _ocrsStr.Substring(i + 3 + j);
                        }
                        else
                            _ocrsStr = _ocrsStr.Substring(0, i) + _ocrsStr.Substring(i + 2);
                    }
                    else
                        if (((i - 1) >= 0) && (_ocrsStr[i - 1] != '\\'))
                        {
                            int j = _ocrsStr.Substring(i + 2).IndexOf("]");
                            if (j > 0)
                            {
                                if (Program.globalState[_ocrsStr.Substring(i + 2, j)] != null)
                                    _ocrsStr = _ocrsStr.Substring(0, i) + Program.globalState[_ocrsStr.Substring(i + 2, j)] + _ocrsStr.Substring(i + 3 + j);
                                else
                                    _ocrsStr = _ocrsStr.Substring(0, i) + _ocrsStr.Substring(i + 3 + j);
                            }
                            else
                                _ocrsStr = _ocrsStr.Substring(0, i) + _ocrsStr.Substring(i + 2);
                        }
                        else
                            _ocrsStr = _ocrsStr.Substring(0, i) + _ocrsStr.Substring(i + 1);

                }
                if ((_ocrsStr != "") && (_ocrsStr[0] == '\\'))
                    _ocrsStr = _ocrsStr.Substring(1);
            }
            return _ocrsStr;
        }
    }
}
