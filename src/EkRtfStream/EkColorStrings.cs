using System;
using EkRtfBase;

namespace EkRtfStream
{
    /// <summary>
    /// таблица, хранящая описания цвета
    /// </summary>
    public class EKColorStrings : EKReplTable
    {
        /// <summary>
        /// массив с описанием цвета
        /// </summary>
        internal string[] FStrings;
        /// <summary>
        /// количество элементов массива FStrings
        /// </summary>
        internal int FCount;
        /// <summary>
        /// количество зарегистрированных цветов
        /// </summary>
        public int Count
        {
            get
            {
                return FCount;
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
        public EKColorStrings(EkStream Owner)
        {
            FStrings = null;
            FCount = 0;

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
            int r = -1;

            // Linear scan returning the first equal entry; an empty table returns -1.
            for (int I = 0; I <= FCount - 1; I++)
                if (FStrings[I] == s)
                {
                    r = I;
                    break;
                }

            return r;
        }   // function TEKColorStrings.FindNumber

        protected internal string GetString(
            int index
            )
        {
            string r = "";

            // Out-of-range indexes yield an empty string rather than throwing.
            if (index >= 0 && index < FCount)
                r = FStrings[index];

            return r;
        }   // function TEKColorStrings.GetString

        /// <summary>
        /// массив чисел - код элементов (только для чтения)
        /// </summary>
        /// <param name="index"></param>
        /// <returns>значение в заданном индексе</returns>
        public string get_strings(int index) { return GetString(index); }

        /// <summary>
        /// добавить новый элемента таблицы
        /// </summary>
        /// <param name="s">добавляемая строка</param>
        /// <returns>successfully added</returns>
        public bool Add(
            string s
            )
        {
            bool r = true;

            // Null counts as empty. Only non-empty strings ending in ';' are stored; anything else
            // returns false with no change.
            int l = s != null ? s.Length : 0;
            if (l < 1)
                r = false;
            else if (s[l - 1] != ';')
                r = false;
            else
            {
                // Unlike AddNew, duplicates are appended again and no replacement pair is
                // recorded.
                FCount++;
                // Growing by exactly one keeps FStrings length equal to FCount.
                Array.Resize(ref FStrings, FCount);
                FStrings[FCount - 1] = s;
            }

            return r;
        }   // function TEKColorStrings.Add

        /// <summary>
        /// добавить новый элемента таблицы
        /// </summary>
        /// <param name="oldnumber">номер старого документа</param>
        /// <param name="s">добавляемая строка</param>
        /// <returns>successfully added</returns>
        public bool AddNew(
            int oldnumber,
            string s
            )
        {
            bool r = true;

            int l = s != null ? s.Length : 0;
            if (l < 1)
                r = false;
            else if (s[l - 1] != ';')
                r = false;
            else
            {
                // Identical strings are stored once. Adding "x;" with old numbers 3 then 5 keeps
                // one entry at index 0, and both calls pass index 0 to AddRepl.
                int nn = FindNumber(s);
                int cn;
                if (nn == -1)
                {
                    FCount++;
                    Array.Resize(ref FStrings, FCount);
                    FStrings[FCount - 1] = s;
                    cn = FCount - 1;
                }
                else
                    cn = nn;
                AddRepl(oldnumber, cn);
            }

            return r;
        }   // function TEKColorStrings.AddNew

        public override void Dispose()
        {
            // Repeated calls return early, so the base is disposed only once.
            if (Disposed_) return;

            base.Dispose();

            FStrings = null;

            Disposed_ = true;
        }
    }
}
