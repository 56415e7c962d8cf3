using System;
using System.Collections;
using EkRtfBase;

namespace EkRtfStream
{
    /// <summary>
    /// структура, хранит шрифт
    /// </summary>
    public struct EKFontStr
    {
        /// <summary>
        /// номер
        /// </summary>
        public UInt32 n;
        /// <summary>
        /// текст попсания шрифта
        /// </summary>
        public string text;
    }
    /// <summary>
    /// структура, хранит строку EKReplTable
    /// </summary>
    public struct EKReplCell
    {
        /// <summary>
        /// Key that EKReplTable sorts and searches by; new_ is what Old2New returns when a lookup
        /// matches this key.
        /// </summary>
        public int old;
        public int new_;
    }
    /// <summary>
    /// таблица, хранящая шрифты
    /// </summary>
    public class EKFontStrings : EKReplTable
    {
        /// <summary>
        /// массив со шрифтами
        /// </summary>
        internal EKFontStr[] FStrings;
        /// <summary>
        /// количество элементов массива FStrings
        /// </summary>
        internal int FCount;
        /// <summary>
        /// количество зарегитрированных шрифтов
        /// </summary>
        public int Count
        {
            get
            {
                return FCount;
            }
        }
        /// <summary>
        /// наибольшее действительно существующее значение в списке Number
        /// </summary>
        internal int FHighNumber;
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
        /// объект - владелец объекта этого класса
        /// </summary>
        internal EkStream FOwnerEKS;
        /// <summary>
        /// конструктор: создаёт и инициализирует объект
        /// </summary>
        /// <param name="Owner"></param>
        public EKFontStrings(EkStream Owner)
        {
            FStrings = null;
            FCount = 0;
            FHighNumber = 0;

            FOwnerEKS = Owner;
        }

        /// <summary>
        /// ищет в таблице номер указанной строки
        /// </summary>
        /// <param name="s">строка для поиска</param>
        /// <returns>-1, если строка не найдена</returns>
        protected internal int FindNumber(
            string s
            )
        {
            // Matches on the description text only, not on the number, and the first match wins.
            int r = -1;

            for (int I = 0; I <= FCount - 1; I++)
                if (FStrings[I].text == s)
                {
                    r = I;
                    break;
                }

            return r;
        }   // function TEkResFontStrings.FindNumber

        protected internal string GetString(
            int index
            )
        {
            string r = "";

            // An index outside 0..FCount-1 gives an empty result instead of an exception.
            if (index >= 0 && index < FCount)
                r = "{\\f" + FStrings[index].n.ToString() + FStrings[index].text;

            return r;
        }   // function TEkResFontStrings.GetString

        /// <summary>
        /// массив чисел - код элементов (только для чтения)
        /// </summary>
        /// <param name="index"></param>
        /// <returns>значение в заданном индексе</returns>
        public string get_strings(int index) { return GetString(index); }

        /// <summary>
        /// добавить новое имя шрифта в таблицу
        /// </summary>
        /// <param name="s">добавляемая строка</param>
        /// <returns>successfully added</returns>
        public bool Add(
            string s
            )
        {
            bool r = true;

            int l = s != null ? s.Length : 0;
            // The shortest accepted form has six characters: "{\f", one digit, one more character
            // and the closing "}".
            if (l < 6)
                r = false;
            else if (s[0] != '{' || s[1] != '\\' || s[2] != 'f'
                || !EkRtfBase.EkRtfBase.Digit(s[3]) || s[l - 1] != '}')
                r = false;
            else
            {
                // Every accepted string is appended, even when its number or text is already
                // stored; FHighNumber keeps the largest number seen.
                FCount++;
                Array.Resize(ref FStrings, FCount);
                int I = 4;
                // Stops at the first non-digit, where s[I - 1] is the character at 0-based
                // position I - 1. For "{\f12 Arial;}" the loop ends with I = 6, so the number has
                // I - 4 = 2 digits. It cannot run past the end because the last character is '}'.
                for (; I <= l && EkRtfBase.EkRtfBase.Digit(s[I - 1]); I++
                    ) ;
                FStrings[FCount - 1].n = Convert.ToUInt32(EkRtfBase.EkRtfBase.Copy(s, 4, I - 4));
                FStrings[FCount - 1].text = EkRtfBase.EkRtfBase.Copy(s, I, l);
                if (FStrings[FCount - 1].n > FHighNumber)
                    FHighNumber = (int)FStrings[FCount - 1].n;
            }

            return r;
        }   // function TEkResFontStrings.Add

        public bool AddNew(
            string s
            )
        {
            bool r = true;

            int l = s != null ? s.Length : 0;
            if (l < 6)
                r = false;
            else if (s[0] != '{' || s[1] != '\\' || s[2] != 'f'
                || !EkRtfBase.EkRtfBase.Digit(s[3]) || s[l - 1] != '}')
                r = false;
            else
            {
                int I = 4;
                for (; I <= l && EkRtfBase.EkRtfBase.Digit(s[I - 1]); I++
                    ) ;
                EKFontStr b;
                b.n = Convert.ToUInt32(EkRtfBase.EkRtfBase.Copy(s, 4, I - 4));
                b.text = EkRtfBase.EkRtfBase.Copy(s, I, l);

                int n = (int)b.n;

                // Deduplicates by text. A known font keeps its stored number. A new one gets
                // FHighNumber + 1 whatever number it carried, so its number is above every number
                // stored so far.
                int f = FindNumber(b.text);
                if (f == -1)
                {
                    FCount++;
                    Array.Resize(ref FStrings, FCount);
                    FHighNumber++;
                    b.n = (uint)FHighNumber;
                    FStrings[FCount - 1] = b;
                }
                else
                    b.n = FStrings[f].n;
                // если номер шрифта старого документа и нового отличаются
                // то заполняется таблица замены номеров
                AddRepl(n, (int)b.n);
            }

            return r;
        }   // function TEkResFontStrings.AddNew

        public void AddFromList(
            ArrayList LS
            )
        {
            // Items that are not strings become null, and Add rejects them. Rejections are ignored
            // here.
            for (int I = 0; I <= LS.Count - 1; I++) Add(LS[I] as string);
        }   // procedure TEkResFontStrings.AddFromList

        public override void Dispose()
        {
            // Repeated calls do nothing. base.Dispose clears the replacement table.
            if (Disposed_) return;

            base.Dispose();

            FStrings = null;

            Disposed_ = true;
        }
    }
}
