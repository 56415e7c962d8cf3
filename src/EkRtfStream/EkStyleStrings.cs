/*
 * Keeps an RTF stream's style table as parsed entries and merges the style tables of other
 * documents into it. Add splits a style group of the current document into its leading number and
 * kind (CutNumber), its trailing name (GetStyleNameFromString) and the remaining text. AddNew
 * takes a style from another document. It either reuses a matching entry or appends one numbered
 * above the highest number so far, and records the old-to-new pair through the inherited AddRepl.
 * Its entries are flagged isnew and keep the other document's font, colour and style numbers until
 * CorrectNewStyles rewrites them, so that call belongs after the owner's font and colour tables
 * have received their AddNew calls. GetString rebuilds the group.
 */
using System;
using EkRtfBase;

namespace EkRtfStream
{
    /// <summary>
    /// структура, хранит стиль
    /// </summary>
    public struct EKStyleStr
    {
        /// <summary>
        /// номер
        /// </summary>
        public UInt32 n;
        /// <summary>
        /// тип 0-без номера, 1-абзацный стиль, 
        /// 2-символьный стиль, 3-стиль секций, 4-стиль таблиц
        /// </summary>
        public byte t;
        /// <summary>
        /// текстовое описание стиля
        /// </summary>
        public string text;
        /// <summary>
        /// имя стиля в виде текстовой строки
        /// </summary>
        public string stylename;
        /// <summary>
        /// новый стиль: для обработки его конструкций \sbasedon, \next, \slink
        /// </summary>
        public bool isnew;
    }
    /// <summary>
    /// таблица, хранящая стили
    /// </summary>
    public class EKStyleStrings : EKReplTable
    {
        /// <summary>
        /// массив со стилями
        /// </summary>
        internal EKStyleStr[] FStrings;
        /// <summary>
        /// количество элементов массива FStrings
        /// </summary>
        internal int FCount;
        /// <summary>
        /// наибольшее действительно существующее значение в списке Number
        /// </summary>
        internal int FHighNumber;
        /// <summary>
        /// объект - владелец объекта этого класса
        /// </summary>
        internal EkStream FOwnerEKS;
        /// <summary>
        /// наибольшее действительно существующее значение в списке Number
        /// </summary>
        public int HighNumber
        {
            get
            {
                return FHighNumber;
            }
        }
        /// <summary>
        /// количество зарегистрированных стилей
        /// </summary>
        public int Count
        {
            get
            {
                return FCount;
            }
        }
        /// <summary>
        /// конструктор: создаёт и инициализирует объект
        /// </summary>
        /// <param name="Owner"></param>
        public EKStyleStrings(EkStream Owner)
        {
            // The table starts empty and FStrings stays null until the first Add or AddNew resizes
            // it. With FHighNumber at 0, a merged style added before any Add gets number 1.
            FStrings = null;
            FCount = 0;
            FHighNumber = 0;

            FOwnerEKS = Owner;
        }

        /// <summary>
        /// разрезать строку и выделить номер
        /// </summary>
        /// <param name="s">строка, получающая номер</param>
        /// <param name="tp">тип стиля</param>
        /// <returns></returns>
        protected internal string CutNumber(
            ref string s,
            ref byte tp
            )
        {
            // The default "0" covers strings too short to carry a number and style groups without
            // a numbering word.
            string r = "0";

            int l = s != null ? s.Length : 0;
            // Add and AddNew reject strings this short before calling here, so this path leaves s
            // unchanged with kind 0.
            if (l < 6)
            {
                r = "0";
                tp = 0;
            }
            else
            {
                int I;
                // A paragraph style such as "{\s12..." has its digits from position 4 on and gets
                // kind 1.
                if (s[1] == '\\' && s[2] == 's')
                {
                    I = 4;
                    tp = 1;
                }
                else if (
                    EkRtfBase.EkRtfBase.Copy(s, 2, 5) == "\\*\\cs"
                    || EkRtfBase.EkRtfBase.Copy(s, 2, 5) == "\\*\\ds"
                    || EkRtfBase.EkRtfBase.Copy(s, 2, 5) == "\\*\\ts")
                {
                    // A character, section or table style written with the \* marker, as in
                    // "{\*\cs5...", has its digits from position 7, and s[4] gives the kind (c to
                    // 2, d to 3, t to 4).
                    I = 7;
                    if (s[4] == 'c') tp = 2;
                    if (s[4] == 'd') tp = 3;
                    if (s[4] == 't') tp = 4;
                }
                else if (
                    EkRtfBase.EkRtfBase.Copy(s, 2, 3) == "\\cs"
                    || EkRtfBase.EkRtfBase.Copy(s, 2, 3) == "\\ds"
                    || EkRtfBase.EkRtfBase.Copy(s, 2, 3) == "\\ts")
                {
                    // These are the same kinds without the \* marker, as in "{\ds2...": the digits
                    // start at position 5 and the kind is read from s[2].
                    I = 5;
                    if (s[2] == 'c') tp = 2;
                    if (s[2] == 'd') tp = 3;
                    if (s[2] == 't') tp = 4;
                }
                else
                {
                    // With no numbering word the number stays "0" but the kind is 1, so GetString
                    // writes such an entry back as "{\s0" followed by the text, and only the
                    // opening brace is cut here.
                    I = 0;
                    r = "0";
                    tp = 1;
                }
                if (I > 0)
                {
                    // As a worked case, s = "{\s12\ql Normal;}" scans the digits 1 and 2, returns
                    // "12" and leaves s = "\ql Normal;}". Stored text therefore never holds the
                    // opening brace or the numbering word.
                    int it = I;
                    for (; I <= l && EkRtfBase.EkRtfBase.Digit(s[I - 1]); I++
                        )
                        ;

                    r = EkRtfBase.EkRtfBase.Copy(s, it, I - it);
                    s = EkRtfBase.EkRtfBase.Copy(s, I, l);
                }
                else
                    s = EkRtfBase.EkRtfBase.Copy(s, 2, l);
            }

            return r;
        }   // procedure TEKStyleStrings.CutNumber

        /// <summary>
        /// ищет в таблице номер указанной строки
        /// </summary>
        /// <param name="s">строка для поиска</param>
        /// <returns>-1, если строка не найдена</returns>
        protected internal int FindNumber(string s)
        {
            int r = -1;

            // Two style texts count as equal when they differ only in the number after \snext. c
            // is s with those digits cut out, so "\ql\snext5 Body;}" becomes "\ql\snext Body;}".
            string c = s;
            int cn = EkRtfBase.EkRtfBase.Pos("\\snext", c);
            if (cn > 0)
            {
                // удаляет номер стиля, следующего  за указанным
                int it = cn + 6;
                int l = s.Length;
                for (; it <= l && EkRtfBase.EkRtfBase.Digit(s[it - 1]); it++)
                    ;
                c = EkRtfBase.EkRtfBase.Copy(s, 1, cn - 1) + EkRtfBase.EkRtfBase.Copy(s, it, l);
            }

            // This is a linear search that returns the first match. An entry is compared only when
            // it and s agree on having a \snext word, and its own \snext digits are cut the same
            // way first.
            for (int I = 0; I <= FCount - 1; I++)
            {
                string s1 = FStrings[I].text;
                int n1 = EkRtfBase.EkRtfBase.Pos("\\snext", s1);
                if ((n1 > 0 && cn > 0)
                    || (n1 == 0 && cn == 0)
                    )
                {
                    if (n1 > 0)
                    {
                        // удаляет номер стиля, следующего за указанным
                        int it = n1 + 6;
                        int l = s1.Length;
                        for (; it <= l && EkRtfBase.EkRtfBase.Digit(s1[it - 1]); it++)
                            ;
                        s1 = EkRtfBase.EkRtfBase.Copy(s1, 1, n1 - 1) + EkRtfBase.EkRtfBase.Copy(s1, it, l);
                    }

                    // The comparison is ordinal, so any difference in case or spacing keeps two
                    // styles apart.
                    if (s1 == c)
                    {
                        r = I;
                        break;
                    }
                }
            }

            return r;
        }   // function TEKStyleStrings.FindNumber

        protected internal string GetString(
            int index
            )
        {
            string s1 = "";
            string r = "";

            // An out-of-range index gives an empty string. The prefix CutNumber removed is rebuilt
            // from t and n: kinds 2 and 4 get the \* marker, kind 3 is written as plain \ds, and
            // kind 0 gets only the brace.
            if (index >= 0 && index < FCount)
            {
                switch (FStrings[index].t)
                {
                    case 0:
                        s1 = "{";
                        break;
                    case 1:
                        s1 = "{\\s" + FStrings[index].n.ToString();
                        break;
                    case 2:
                        s1 = "{\\*\\cs" + FStrings[index].n.ToString();
                        break;
                    case 3:
                        s1 = "{\\ds" + FStrings[index].n.ToString();
                        break;
                    case 4:
                        s1 = "{\\*\\ts" + FStrings[index].n.ToString();
                        break;
                }
                r = s1 + FStrings[index].text;
            }

            return r;
        }   // function TEKStyleStrings.GetString

        /// <summary>
        /// массив чисел - код элементов (только для чтения)
        /// </summary>
        /// <param name="index"></param>
        /// <returns>значение в заданном индексе</returns>
        public string get_strings(int index) { return GetString(index); }

        /// <summary>
        /// добавить новую строку в таблицу
        /// </summary>
        /// <param name="s">добавляемая строка</param>
        /// <returns>successfully added</returns>
        public bool Add(string s)
        {
            FOwnerEKS.FOwner.PrintRTI("Enter TEKStyleStrings.Add");
            bool r = true;

            int l = s != null ? s.Length : 0;
            string s1 = "";
            // Every character below code 32, such as line breaks and tabs, is dropped first, so a
            // group read across several lines is checked and stored as one line. A null s ends up
            // empty and is rejected.
            for (int I = 1; I <= l; I++)
                if (s[I - 1] > 31) s1 = s1 + s[I - 1];
            s = s1;

            s1 = "";

            l = s != null ? s.Length : 0;
            // Only a string of at least 6 characters that opens with '{' and closes with ";}" is
            // accepted; anything else returns false and stores nothing.
            if (l < 6)
                r = false;
            else if (s[0] != '{' || s[l - 2] != ';' || s[l - 1] != '}')
                r = false;
            else
            {
                // The array grows by one for each accepted style, so FStrings.Length stays equal
                // to FCount.
                FCount++;
                Array.Resize(ref FStrings, FCount);
                byte tp = 0;
                // CutNumber runs before the name is read, so text keeps only what follows the
                // number. The name stays inside text and is also copied to stylename.
                string n1 = CutNumber(ref s, ref tp);
                string stn = GetStyleNameFromString(ref s, false);
                FOwnerEKS.FOwner.PrintRTI("style_name = " + stn);
                FStrings[FCount - 1].n = Convert.ToUInt32(n1);
                FStrings[FCount - 1].t = tp;
                FStrings[FCount - 1].text = s;
                FStrings[FCount - 1].stylename = stn;
                FStrings[FCount - 1].isnew = false;
                // FHighNumber tracks the largest number seen, and AddNew uses it as the base for
                // the numbers it hands out.
                if (FStrings[FCount - 1].n > FHighNumber)
                    FHighNumber = (int)FStrings[FCount - 1].n;
            }

            FOwnerEKS.FOwner.PrintRTI("Exit TEKStyleStrings.Add");
            return r;
        }   // function TEKStyleStrings.Add

        public bool AddNew(string s)
        {
            // AddNew merges a style group from another document after the same cleaning and shape
            // checks as Add, returning false and storing nothing when they fail.
            FOwnerEKS.FOwner.PrintRTI("Enter TEKStyleStrings.AddNew");
            bool r = true;

            int l = s != null ? s.Length : 0;
            string s1 = "";
            for (int I = 1; I <= l; I++) if (s[I - 1] > 31) s1 = s1 + s[I - 1];
            s = s1;

            s1 = "";

            l = s.Length;
            if (l < 6)
                r = false;
            else if (s[0] != '{' || s[l - 2] != ';' || s[l - 1] != '}')
                r = false;
            else
            {
                // The name is read before the number is cut, so an existing style with the same
                // name can be looked up.
                string stn = GetStyleNameFromString(ref s, false);
                int fn = FindNumberByStyleName(stn);
                // When RTFStyleMode is 1, a named style that already exists is not copied. Its old
                // number is mapped to the existing entry's number, and nothing is recorded when
                // the two numbers are equal.
                if (stn.Length > 0 && FOwnerEKS.FOwner.RTFStyleMode == 1 && fn > -1)
                {
                    FOwnerEKS.FOwner.PrintRTI("RTFStyleMode = 1 foundnumber = " + Convert.ToString(fn));
                    byte tp = 0;
                    string n1 = CutNumber(ref s, ref tp);
                    int n = (int)Convert.ToUInt32(n1);
                    if (n != (int)FStrings[fn].n)
                        AddRepl(n, (int)FStrings[fn].n);
                    FOwnerEKS.FOwner.PrintRTI("RTFStyleMode = 1 AddRepl " + Convert.ToString(n) + ", " + Convert.ToString(FStrings[fn].n));
                }
                else
                {
                    // In any other mode a name clash is settled by deleting the name from the
                    // incoming text, so "{\s3\ql Body;}" becomes "{\s3\ql ;}". The new entry gets
                    // an empty stylename, and FindNumberByStyleName keeps returning the first
                    // entry.
                    if (fn > -1)
                    {
                        FOwnerEKS.FOwner.PrintRTI("Before style name delete: " + s);
                        stn = GetStyleNameFromString(ref s, true);
                        stn = "";
                        FOwnerEKS.FOwner.PrintRTI("After style name delete: " + s);
                    }
                    byte tp = 0;
                    string n1 = CutNumber(ref s, ref tp);

                    l = s.Length;

                    EKStyleStr st;
                    st.n = Convert.ToUInt32(n1);
                    st.t = tp;
                    st.text = s;
                    st.stylename = stn;
                    st.isnew = true;

                    // A text match is tried only for a style that has no \sbasedon or \slink and
                    // either has no \snext or has a \snext naming its own number. Any other
                    // reference still uses the other document's numbering and could point at a
                    // different style here.
                    bool ok = false;
                    fn = -1;
                    int cn = EkRtfBase.EkRtfBase.Pos("\\snext", s);
                    if (EkRtfBase.EkRtfBase.Pos("\\sbasedon", s) == 0
                        && EkRtfBase.EkRtfBase.Pos("\\slink", s) == 0
                        )
                        if (cn == 0) ok = true;
                        else
                        {
                            int it = cn + 6;
                            int i1 = it;
                            // пропускает номера других стилей
                            for (; it <= l && EkRtfBase.EkRtfBase.Digit(s[it - 1]); it++
                                )
                                ;
                            // The digits after \snext are compared with the style's own number
                            // string: "{\s3...\snext3 ..." passes and "\snext4" does not.
                            if (n1 == EkRtfBase.EkRtfBase.Copy(s, i1, it - i1))
                                ok = true;
                        }

                    int n = (int)st.n;
                    if (ok)
                        fn = FindNumber(st.text);

                    // When no reusable entry exists, the style is appended as number FHighNumber +
                    // 1. For example, with FHighNumber 15, an unmatched "{\s3\ql\snext3 Body;}" is
                    // stored as number 16 and AddRepl(3, 16) is recorded. Its text still says
                    // \snext3 until CorrectNewStyles rewrites it.
                    if (fn == -1)
                    {
                        FCount++;
                        Array.Resize(ref FStrings, FCount);
                        FHighNumber++;
                        st.n = (uint)FHighNumber;
                        FStrings[FCount - 1] = st;
                    }
                    else
                        st.n = FStrings[fn].n;
                    // Unlike the RTFStyleMode 1 branch, this branch records the pair even when the
                    // old and new numbers are equal.
                    AddRepl(n, (int)st.n);
                }
                FOwnerEKS.FOwner.PrintRTI("Exit TEKStyleStrings.AddNew");
            }


            return r;
        }   // function TEKStyleStrings.AddNew

        public void CorrectNewStyles()
        {
            // The loop walks the whole array but rewrites only the entries AddNew marked isnew.
            int c = FStrings.Length;
            for (int I = 0; I < c; I++)
                if (FStrings[I].isnew)
                {
                    string s = FStrings[I].text;
                    int J = 1;
                    // Each \f followed by a digit is a font reference, and its number is replaced
                    // through the font table's Old2New; the digit test skips words such as \fs or
                    // \fi. The loop bound is re-read because a replacement can change the length
                    // of s.
                    for (; J <= s.Length - 2; J++)
                        if (s[J - 1] == '\\' && s[J] == 'f'
                            && EkRtfBase.EkRtfBase.Digit(s[J + 1]))
                        {
                            int K = J + 2; int L = K; int l = s.Length;
                            for (; K <= l && EkRtfBase.EkRtfBase.Digit(s[K - 1]); K++
                                ) ;
                            int nf = Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(s, L, K - L));
                            int nf1 = FOwnerEKS.FontTable.Old2New(nf);
                            s = EkRtfBase.EkRtfBase.Copy(s, 1, J - 1) + "\\f" + nf1.ToString().Trim() + EkRtfBase.EkRtfBase.Copy(s, K, l);
                        }
                    J = 1;
                    // Colour references work the same way: \cf followed by a digit is mapped
                    // through the colour table. The font pass above never touches them because it
                    // needs 'f' right after the backslash.
                    for (; J <= s.Length - 3; J++)
                        if (s[J - 1] == '\\' && s[J] == 'c' && s[J + 1] == 'f'
                            && EkRtfBase.EkRtfBase.Digit(s[J + 3 - 1]))
                        {
                            int K = J + 3; int L = K; int l = s.Length;
                            for (; K <= l && EkRtfBase.EkRtfBase.Digit(s[K - 1]); K++
                                ) ;
                            int nf = Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(s, L, K - L));
                            int nf1 = FOwnerEKS.ColorTable.Old2New(nf);
                            s = EkRtfBase.EkRtfBase.Copy(s, 1, J - 1) + "\\cf" + nf1.ToString().Trim() + EkRtfBase.EkRtfBase.Copy(s, K, l);
                        }

                    // Only the first \snext, \sbasedon and \slink are remapped, each through this
                    // table's own Old2New. If styles map 3 to 16, fonts 2 to 0 and colours 1 to 4,
                    // then "\ql\f2\cf1\snext3 Body;}" becomes "\ql\f0\cf4\snext16 Body;}".
                    J = EkRtfBase.EkRtfBase.Pos("\\snext", s);
                    if (J > 0)
                    {
                        int K = J + 6; int L = K; int l = s.Length;
                        for (; K <= l && EkRtfBase.EkRtfBase.Digit(s[K - 1]); K++
                            ) ;
                        int nf = Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(s, L, K - L));
                        int nf1 = Old2New(nf);
                        s = EkRtfBase.EkRtfBase.Copy(s, 1, J - 1) + "\\snext" + nf1.ToString().Trim() + EkRtfBase.EkRtfBase.Copy(s, K, l);
                    };

                    J = EkRtfBase.EkRtfBase.Pos("\\sbasedon", s);
                    if (J > 0)
                    {
                        int K = J + 9; int L = K; int l = s.Length;
                        for (; K <= l && EkRtfBase.EkRtfBase.Digit(s[K - 1]); K++
                            ) ;
                        int nf = Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(s, L, K - L));
                        int nf1 = Old2New(nf);
                        s = EkRtfBase.EkRtfBase.Copy(s, 1, J - 1) + "\\sbasedon" + nf1.ToString().Trim() + EkRtfBase.EkRtfBase.Copy(s, K, l);
                    };

                    J = EkRtfBase.EkRtfBase.Pos("\\slink", s);
                    if (J > 0)
                    {
                        int K = J + 6; int L = K; int l = s.Length;
                        for (; K <= l && EkRtfBase.EkRtfBase.Digit(s[K - 1]); K++
                            ) ;
                        int nf = Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(s, L, K - L));
                        int nf1 = Old2New(nf);
                        s = EkRtfBase.EkRtfBase.Copy(s, 1, J - 1) + "\\slink" + nf1.ToString().Trim() + EkRtfBase.EkRtfBase.Copy(s, K, l);
                    };

                    // The flag is cleared so that a later call does not map the same numbers a
                    // second time.
                    FStrings[I].text = s;
                    FStrings[I].isnew = false;
                }
        }   // procedure TEKStyleStrings.CorrectNewStyles

        protected internal int FindNumberByStyleName(
            string s
            )
        {
            int r = -1;

            // The name is trimmed first, and an empty name never matches, so unnamed styles
            // (including merged ones whose name was deleted) are never found. The match is exact
            // and case-sensitive, and the first entry wins.
            s = s.Trim();
            if (s != "")
            {
                for (int I = 0; I <= FCount - 1; I++)
                    if (s == FStrings[I].stylename)
                    {
                        r = I;
                        break;
                    };
            };

            return r;
        }   // function TEKStyleStrings.FindNumberByStyleName

        protected internal string GetStyleNameFromString(
            ref string s,
            bool DeleteNameFromStyle
            )
        {
            int l = s.Length;
            string r;

            // When s is shorter than 6 characters or does not end in ";}", the method returns ""
            // and leaves s untouched.
            if (l < 6)
            {
                r = "";
                return r;
            }
            if (s[l - 1 - 1] != ';' || s[l - 1] != '}')
            {
                r = "";
                return r;
            };

            // The loop scans backwards from before the closing brace for the last control word.
            // That is a backslash with no backslash on either side and no apostrophe after it, so
            // escaped backslashes and \' hex escapes are passed over. sp keeps the lowest space
            // seen on the way, so a name with spaces such as "Heading 1" is taken whole.
            int sp = 0, bf = 0;
            for (int I = l - 1; I >= 1; I--)
            {
                if (s[I - 1] == ' ') sp = I;
                if (I > 1 && s[I - 1] == '\\' && s[I - 1 - 1] != '\\'
                    && s[I + 1 - 1] != '\\' && s[I + 1 - 1] != '\''
                    )
                {
                    bf = I;
                    break;
                }
            };

            r = "";
            // The name is the text after that space up to ";}", trimmed. "\ql\snext3 Heading 1;}"
            // gives "Heading 1", and with no control word or no space after it the result is "".
            if (bf > 0 && sp > 0)
                r = EkRtfBase.EkRtfBase.Copy(s, sp + 1, l - sp - 2).Trim();

            if (bf > 0 && sp > 0)
            {
                // With DeleteNameFromStyle set, the name is cut: the text keeps everything up to
                // and including the space and is closed with ";}" again.
                if (DeleteNameFromStyle)
                    s = EkRtfBase.EkRtfBase.Copy(s, 1, sp) + ";}";
            };

            return r;
        }   // function TEKStyleStrings.GetStyleName

        public override void Dispose()
        {
            // The Disposed_ guard makes repeated calls return at once; the base table is disposed
            // before the array is dropped.
            if (Disposed_) return;

            base.Dispose();

            FStrings = null;

            Disposed_ = true;
        }
    }
}
