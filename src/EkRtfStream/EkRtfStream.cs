/*
 * Merges an RTF fragment, taken from a field or variable, into the report's output stream. A
 * sorted table of control words tells EkStream, for each word met in the fragment, whether to drop
 * it, drop its whole group, copy it, copy it with its number remapped, or pass it to a numbered
 * procedure. InsertRtf seeds the parser's font, color and style tables from the report, runs it
 * over the encoded fragment, optionally cuts the fragment's last paragraph mark, and then appends
 * the table entries the fragment added back to the report. The two public entry points differ only
 * in that cutting flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EkRtfBase;

namespace EkRtfStream
{
    /// <summary>
    /// вставка RTF-текста из поля или переменной (формат FRTF) в отчёт
    /// </summary>
    public static class EkRtfStream
    {
        /// <summary>
        /// таблица управляющих слов вставляемого текста: слово (с обратной косой чертой, 
        /// в нижнем регистре), действие и номер процедуры TEKStream.
        /// Отсортирована по слову (порядковое сравнение) - EkStream.FindKeyWord ищет в ней 
        /// делением пополам. Слово, которого нет в таблице, пропускается (amSkip).
        /// </summary>
        public static readonly TEKkwAction[] kwtable = CreateKwTable();

        /// <summary>
        /// Adds one entry per word of the list, all sharing the same action and procedure number;
        /// the backslash is prefixed here, so the lists below are written as bare words.
        /// </summary>
        private static void AddKw(List<TEKkwAction> l, EKkwActionMethod a, ushort proc, string words)
        {
            // Splitting on spaces and line breaks with empty entries removed lets the verbatim
            // lists span several indented lines; for example "f" becomes the key "\f".
            foreach (string w in words.Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                l.Add(new TEKkwAction("\\" + w, a, proc));
        }

        /// <summary>
        /// Runs once, when the static kwtable field is initialised; the groups below may be added
        /// in any order because the array is sorted at the end.
        /// </summary>
        private static TEKkwAction[] CreateKwTable()
        {
            List<TEKkwAction> l = new List<TEKkwAction>();

            //заголовок вставляемого документа и свойства его документа/раздела - в текст не попадают
            AddKw(l, EKkwActionMethod.amSkip, 0, @"rtf ansi mac pc pca ansicpg adeff deflang deflangfe adeflang
                stshfdbch stshfloch stshfhich stshfbi nouicompat viewkind viewscale viewzk viewbksp
                paperw paperh margl margr margt margb gutter landscape facingp deftab widowctrl ftnbj aenddoc
                fet formshade horzdoc dghspace dgvspace dghorigin dgvorigin dghshow dgvshow jexpand htmautsp
                nolnhtadjtbl useltbaln alntblind lytcalctblwd lyttblrtgr lnbrkrule nobrkwrptbl snaptogridincell
                allowfieldendsel wrppunct asianbrkrule newtblstyruls nogrowautofit utinl fromtext fromhtml
                sectd sect linex endnhere sectlinegrid sectdefaultcl sftnbj sectunlocked pgwsxn pghsxn
                marglsxn margrsxn margtsxn margbsxn guttersxn headery footery cols colsx titlepg
                sbknone sbkpage sbkcol sbkeven sbkodd pgnstarts pgnrestart pgndec vertalt ltrsect rtlsect");
            //шрифт по умолчанию - запомнить (1)
            AddKw(l, EKkwActionMethod.amSkipRun, 1, @"deff");
            //номер шрифта без своей процедуры замены (\af) - пропустить
            AddKw(l, EKkwActionMethod.amSkip, 0, @"af");

            //таблицы вставляемого документа - слить с таблицами отчёта
            AddKw(l, EKkwActionMethod.amReadBlockRun, 2, @"fonttbl");
            // Color and style tables use the same block-reading action as the font table but their
            // own procedures, 4 and 5.
            AddKw(l, EKkwActionMethod.amReadBlockRun, 4, @"colortbl");
            AddKw(l, EKkwActionMethod.amReadBlockRun, 5, @"stylesheet");
            // The list tables get actions of their own instead of the block-reading action used
            // for fonts, colors and styles.
            AddKw(l, EKkwActionMethod.amProcessListTable, 20, @"listtable");
            AddKw(l, EKkwActionMethod.amProcessListOverrideTable, 21, @"listoverridetable");

            //группы, не являющиеся текстом (сведения, генератор, колонтитулы, служебные таблицы ...) - пропустить целиком
            AddKw(l, EKkwActionMethod.amSkipBlock, 0, @"info generator xmlnstbl rsidtbl filetbl revtbl pgptbl
                protusertbl mmathpr themedata colorschememapping datastore defchp defpap pgdsctbl wgrffmtfilter
                docvar userprops template passwordhash ftnsep ftnsepc ftncn aftnsep aftnsepc aftncn
                header headerl headerr headerf footer footerl footerr footerf nonshppict nonesttables
                latentstyles fchars lchars oldcprops oldpprops oldsprops oldtprops xmlopen xmlclose
                atnid atnauthor atndate atnref atnparent annotation atrfstart atrfend pnseclvl tc tcn xe");
            //рисунки, объекты, фигуры, закладки - сохранить группу как есть
            AddKw(l, EKkwActionMethod.amSaveBlock, 0, @"pict shppict object shp shpgrp do bkmkstart bkmkend
                formfield datafield");

            //номера шрифтов, цветов и стилей - перевести в номера таблиц отчёта
            AddKw(l, EKkwActionMethod.amSaveChange, 6, @"f");
            AddKw(l, EKkwActionMethod.amSaveChange, 7, @"cb");
            // In RTF all these words take a color number, so they share procedure 8, while \cb has
            // its own procedure 7.
            AddKw(l, EKkwActionMethod.amSaveChange, 8, @"cf chcbpat chcfpat brdrcf cfpat cbpat ulc pncf");
            // \s, \cs, \ds and \ts are paragraph, character, section and table style numbers in
            // RTF; each is routed to its own procedure.
            AddKw(l, EKkwActionMethod.amSaveChange, 9, @"s");
            AddKw(l, EKkwActionMethod.amSaveChange, 10, @"cs");
            AddKw(l, EKkwActionMethod.amSaveChange, 11, @"ds");
            // \plain, which in RTF resets character formatting including the font, goes to
            // procedure 12 instead of being copied as is.
            AddKw(l, EKkwActionMethod.amSaveChange, 12, @"plain");
            AddKw(l, EKkwActionMethod.amSaveChange, 13, @"highlight");
            AddKw(l, EKkwActionMethod.amSaveChange, 15, @"pnf");
            AddKw(l, EKkwActionMethod.amSaveChange, 19, @"ts");
            //цвета ячеек и строк таблицы - вне таблицы отчёта
            AddKw(l, EKkwActionMethod.amSaveChange, 17, @"clcbpat clcfpat clcbpatraw clcfpatraw trcbpat trcfpat");

            //абзацы и строки - по месту вставки (в таблице отчёта или вне её)
            AddKw(l, EKkwActionMethod.amSaveChange, 14, @"row");
            // Unlike \pard, \par uses the run action with procedure 18; InsertRtf later uses the
            // parser's FLastParPosition to find the last \par that was written.
            AddKw(l, EKkwActionMethod.amSaveChange, 16, @"pard");
            AddKw(l, EKkwActionMethod.amSaveRun, 18, @"par");

            //списки
            AddKw(l, EKkwActionMethod.amSaveChange, 22, @"listtext");
            AddKw(l, EKkwActionMethod.amSaveChange, 23, @"ls");
            AddKw(l, EKkwActionMethod.amSaveChange, 24, @"ilvl");

            //описание таблицы текста - вне таблицы отчёта сохранить, в таблице отчёта пропустить
            AddKw(l, EKkwActionMethod.amSkipInTable, 0, @"trowd trgaph trleft trrh trql trqr trqc trhdr trkeep
                trkeepfollow trbrdrt trbrdrl trbrdrb trbrdrr trbrdrh trbrdrv trautofit trftswidth trwwidth
                trftswidthb trwwidthb trftswidtha trwwidtha trpaddl trpaddr trpaddt trpaddb trpaddfl trpaddfr
                trpaddft trpaddfb trspdl trspdr trspdt trspdb trspdfl trspdfr trspdft trspdfb trshdng trpat
                tblind tblindtype tbllkborder tbllkshading tbllkfont tbllkcolor tbllkbestfit tbllkhdrrows
                tbllklastrow tbllkhdrcols tbllklastcol tbllknocolband tbllknorowband ltrrow rtlrow irow irowband
                lastrow taprtl itap cellx cell nestcell nestrow nesttableprops
                clbrdrt clbrdrl clbrdrb clbrdrr cldglu cldgll clmgf clmrg clvmgf clvmrg clvertalt clvertalc
                clvertalb cltxlrtb cltxtbrl cltxbtlr cltxlrtbv cltxtbrlv clftswidth clwwidth clpadl clpadr
                clpadt clpadb clpadfl clpadfr clpadft clpadfb clnowrap clhidemark clshdng clshdngraw
                clshdrawnil clbghoriz clbgvert clbgfdiag clbgbdiag clbgcross clbgdcross clbgdkhor clbgdkvert
                clbgdkfdiag clbgdkbdiag clbgdkcross clbgdkdcross");

            //текст: символы
            AddKw(l, EKkwActionMethod.amSave, 0, @"b i ul ulnone uld uldash uldashd uldashdd uldb ulhwave ulldash
                ulth ulthd ulthdash ulthdashd ulthdashdd ulthldash ululdbwave ulw ulwave strike striked scaps
                caps v webhidden fs expnd expndtw kerning up dn sub super nosupersub outl shad embo impr
                lang langfe langnp langfenp noproof charscalex cgrid loch hich dbch rtlch ltrch fcs cchs
                ab ai afs alang chshdng chbghoriz chbgvert chbgfdiag chbgbdiag chbgcross chbgdcross
                chbgdkhoriz chbgdkvert chbgdkfdiag chbgdkbdiag chbgdkcross chbgdkdcross chbrdr animtext
                accnone accdot acccomma accunderdot acccircle horzvert twoinone fittext");
            //текст: абзацы, табуляция, границы, заливка
            AddKw(l, EKkwActionMethod.amSave, 0, @"ql qr qc qj qd qk qt fi li ri lin rin sb sa sl slmult
                sbauto saauto lisb lisa keep keepn widctlpar nowidctlpar pagebb hyphpar noline outlinelevel
                rtlpar ltrpar aspalpha aspnum faauto fahang facenter faroman favar fafixed adjustright
                nosnaplinegrid contextualspace wrapdefault nooverflow nowwrap nocwrap indmirror spv intbl
                tx tb tqr tqc tqdec tldot tlhyph tlul tlth tleq tlmdot jclisttab
                brdrt brdrb brdrl brdrr brdrbtw brdrbar box brdrs brdrth brdrsh brdrdb brdrdot brdrdash
                brdrhair brdrdashsm brdrdashd brdrdashdd brdrtriple brdrtnthsg brdrthtnsg brdrtnthtnsg
                brdrtnthmg brdrthtnmg brdrtnthtnmg brdrtnthlg brdrthtnlg brdrtnthtnlg brdrwavy brdrwavydb
                brdrdashdotstr brdremboss brdrengrave brdroutset brdrinset brdrnone brdrnil brdrframe brdrw brsp
                shading bghoriz bgvert bgfdiag bgbdiag bgcross bgdcross bgdkhoriz bgdkvert bgdkfdiag
                bgdkbdiag bgdkcross bgdkdcross");
            //текст: специальные символы, юникод, поля, сноски, нумерация абзацев
            AddKw(l, EKkwActionMethod.amSave, 0, @"tab line page column emdash endash emspace enspace qmspace
                bullet lquote rquote ldblquote rdblquote zwj zwnj zwbo zwnbo ltrmark rtlmark softline softpage
                softcol softlheight chdate chdpl chdpa chtime chpgn sectnum chftn chftnsep chftnsepc
                u uc upr ud field fldinst fldrslt fldlock flddirty fldedit fldpriv footnote ftnalt
                pn pntext pnlvl pnlvlblt pnlvlbody pnlvlcont pnnumonce pnacross pnhang pnrestart pncard pndec
                pnucltr pnucrm pnlcltr pnlcrm pnord pnordt pnb pni pncaps pnscaps pnul pnuld pnuldb pnulnone
                pnulw pnstrike pnfs pnindent pnsp pnprev pnqc pnql pnqr pnstart pntxta pntxtb");

            // Sorting happens after every group is added, so a new word can be placed in whichever
            // list fits its handling.
            TEKkwAction[] r = l.ToArray();
            // The ordinal order has to match the comparison of the binary search in
            // EkStream.FindKeyWord; all keys share the leading backslash, so the word decides,
            // e.g. "\cb" sorts before "\cbpat".
            Array.Sort(r, delegate (TEKkwAction x, TEKkwAction y) { return string.CompareOrdinal(x.n, y.n); });
            return r;
        }

        /// <summary>
        /// вставить RTF-текст s в поток отчёта Outf: шрифты, цвета, стили и списки текста 
        /// добавляются в таблицы отчёта, их номера в тексте заменяются на номера в таблицах отчёта
        /// </summary>
        public static void InsertRtfMemo(EkBaseRTFReport report, Stream Outf, ref string s)
        {
            // With false the parser writes straight to Outf and the fragment keeps its final \par.
            InsertRtf(report, Outf, ref s, false);
        }

        /// <summary>
        /// то же, что InsertRtfMemo, но без последнего знака абзаца текста - 
        /// текст продолжает абзац, в котором стоит команда
        /// </summary>
        public static void InsertRtfMemoPar(EkBaseRTFReport report, Stream Outf, ref string s)
        {
            // With true the output is buffered so the last \par can be cut before anything reaches
            // Outf.
            InsertRtf(report, Outf, ref s, true);
        }

        /// <summary>
        /// Outf is written to but not disposed here and stays with the caller; the source stream,
        /// the buffer and the parser are disposed in the finally block.
        /// </summary>
        private static void InsertRtf(EkBaseRTFReport report, Stream Outf, ref string s, bool KillLastPar)
        {
            // The exit trace below is reached only when no exception leaves the try block.
            report.PrintRTI("Enter EkRtfStream.InsertRtf");
            // The fragment is encoded with the report's write encoding, so the parser works on the
            // same bytes the report would write.
            MemoryStream src = new MemoryStream(report.FWriteEncoding.GetBytes(s));
            MemoryStream tmp = null;
            EkStream eks = new EkStream(report, src);
            try
            {
                //загрузить таблицы отчёта: новое из текста добавляется в их конец
                eks.FontTable.AddFromList(report.RTFFont);
                for (int i = 0; i <= report.RTFColor.Count - 1; i++)
                    eks.ColorTable.Add(report.RTFColor[i].ToString());
                for (int i = 0; i <= report.RTFStyle.Count - 1; i++)
                    eks.StyleTable.Add(report.RTFStyle[i].ToString());
                // These sizes mark where entries from the fragment begin; e.g. with 3 report fonts
                // and one new font in the fragment, FontTable ends with Count 4 and only index 3
                // is copied back below.
                int FontCount = eks.FontTable.Count;
                int ColorCount = eks.ColorTable.Count;
                int StyleCount = eks.StyleTable.Count;

                // The whole output must be held in memory here, because the position of the last
                // \par is known only after Process has finished.
                if (KillLastPar)
                {
                    tmp = new MemoryStream();
                    eks.OutStream = tmp;
                }
                else
                    eks.OutStream = Outf;
                // OutStream has to be set before this call, since Process reads src and writes to
                // that stream.
                eks.Process();

                if (KillLastPar)
                {
                    // ToArray returns all buffered bytes whatever the stream's current position
                    // is.
                    byte[] buf = tmp.ToArray();
                    int n = buf.Length;
                    int p = -1;
                    int pl = 0;
                    // When FLastParPosition is -1 the search is skipped, p stays -1 and the buffer
                    // is written unchanged.
                    if (eks.FLastParPosition > -1)
                    {
                        //\par мог быть записан после отложенного текста ("{") - найти его
                        for (int i = (int)eks.FLastParPosition; i + 3 < n; i++)
                            if (buf[i] == '\\' && buf[i + 1] == 'p' && buf[i + 2] == 'a' && buf[i + 3] == 'r')
                            {
                                p = i;
                                // pl covers the four bytes of \par plus the delimiter after it;
                                // e.g. buf "ab\par }" with FLastParPosition 2 and a one-space
                                // delimiter gives p = 2, pl = 5, and "ab}" is written.
                                pl = 4 + eks.FLastParDelimeter.Length;
                                break;
                            }
                    }
                    if (p > -1)
                    {
                        // The bytes before and after the cut go out in two writes, leaving out
                        // exactly pl bytes.
                        Outf.Write(buf, 0, p);
                        Outf.Write(buf, p + pl, n - p - pl);
                    }
                    else
                        Outf.Write(buf, 0, n);
                }

                //добавленное из текста - в таблицы отчёта
                for (int i = FontCount; i <= eks.FontTable.Count - 1; i++)
                    report.RTFFont.Add(eks.FontTable.get_strings(i));
                for (int i = ColorCount; i <= eks.ColorTable.Count - 1; i++)
                    report.RTFColor.Add(eks.ColorTable.get_strings(i));
                for (int i = StyleCount; i <= eks.StyleTable.Count - 1; i++)
                    report.RTFStyle.Add(eks.StyleTable.get_strings(i));
            }
            finally
            {
                eks.Dispose();
                src.Dispose();
                if (tmp != null) tmp.Dispose();
            }
            report.PrintRTI("Exit EkRtfStream.InsertRtf");
        }
    }
}
