/*
 * Tokenizes an RTF input stream and rewrites it into an output stream, so that the body of one RTF
 * document can be merged into another held by an EkBaseRTFReport. Process calls ReadNext for one
 * token at a time and records the offset of each '{' on a position stack. It sends each control
 * word through FindKeyWord to an action from the shared kwtable: write it unchanged, write it with
 * its number remapped, drop it, or rewind to the group's '{' and skip, copy or parse the whole
 * group. The font, color, style, list and list-override groups are parsed into tables that map the
 * inserted file's numbers to the owner's numbers, and each body word is remapped with whatever
 * those tables hold when it is met. List groups are tokenized by a second EkStream over an
 * in-memory copy, through ProcessToStringList.
 */
using System;
using System.IO;
using EkRtfBase;
using System.Collections.Generic;
using System.Text;

namespace EkRtfStream
{
	/// <summary>
	/// Holds one input stream, the position stack for its open groups and the inserted file's
	/// number-mapping tables. Dispose releases the tables but neither stream, so whoever creates
	/// the streams keeps ownership of FStream and FOutStream.
	/// </summary>
	public class EkStream : IDisposable
	{
		/// <summary>
		/// Source read by ReadNext and the group scanners; several methods seek back into it, so it
		/// must support seeking.
		/// </summary>
		internal Stream FStream;
		//внешний (входящий) файл
		internal Stream FOutStream;
		//внутренний файл-поток
		internal EkBaseRTFReport FOwner;
		/// <summary>
		/// Length of FStream, read once in the constructor and cast to int; every read loop stops
		/// at this value.
		/// </summary>
		internal int FSize;
		//длина файла
		internal EKkwType Fkw;
		//тип текущей лексемы
		internal string FPreWrite;
		//сохраняемый в текущий момент текст
		internal string FLastRead;
		//последняя лексема ReadNext
		internal string FLastKey;
		//последняя лексема - ключевое слово (всё после слеша без номера)
		internal string FLastParam;
		//параметр последней лексемы - ключевого слова
		internal string FLastDelimeter;
		//разделитель для последней лексемы - ключевого слова
		internal long FLastParPosition;
		//внутр. позиция (во внутр. потоке) последнего параграфа в таблице
		internal string FLastParDelimeter;
		//делимитер последнего параграфа
		internal int[] FPositionStack;
		/// <summary>
		/// Allocated length of FPositionStack; Push grows it by one slot at a time.
		/// </summary>
		internal int FStackSize;
		/// <summary>
		/// Index of the top entry of FPositionStack, -1 when no group is open; Pop returns -1 in
		/// that case.
		/// </summary>
		internal int FStackCur;
		internal string FDefFont;
		//код шрифта "по умолчанию" (используемого при работе с файлом, без вставок)
		internal string FNewDefFont;
		//Новый код "по умол.", согласующийся с порядком шр. в ком. таблице
		//группы данных, используемые при построении документа
		//таблицы стилей, цветов и шрифтов из вставляемого файла
		internal EKStyleStrings FStyleTable;
		internal EKFontStrings FFontTable;
		internal EKColorStrings FColorTable;
		//таблица перевода номеров Pictures \listpicture из вставляемого файла к номерам 
		//в общей списочник=списочник основного документ+добавленных PictList
		internal EKReplTable FPictListRepl;
		//замены номеров списков
		internal EKReplTable FListIDRepl;
		internal EKReplTable FListTemplateIDRepl;
		//параметры для создания новых \listoverride \lsid
		internal EKReplTable FLsIDRepl;
		//массив со списком уже записаных элементов Listoverride \lsid
		protected internal bool Disposed_;

		/// <summary>
		/// Sets the target used by Write and Process; Process returns false at once while it is
		/// null.
		/// </summary>
		protected internal void SetOutStream(Stream Value)
		{
			FOutStream = Value;
		}

		/// <summary>
		/// Records the offset of the '{' that ReadNext has just consumed; Position is already one
		/// byte past it, hence the -1, e.g. a brace at offset 120 leaves Position 121 and 120 is
		/// stored. The array grows when full, and any exception makes the result false.
		/// </summary>
		protected internal bool Push()
		{
			bool proc_ = true;
			try
			{
				if (FStackSize <= FStackCur + 1)
				{
					Array.Resize(ref FPositionStack, FStackSize + 1);
					FStackSize++;
				}
				FStackCur++;
				FPositionStack[FStackCur] = (int)FStream.Position - 1;
			}
			catch
			{
				proc_ = false;
			}
			return proc_;
		}

		/// <summary>
		/// Removes and returns the offset pushed for the innermost open group; the block actions
		/// seek there to re-read the group from its '{'. An empty stack yields -1, and callers then
		/// skip the action.
		/// </summary>
		protected internal int Pop()
		{
			int result;
			if (FStackCur > -1)
			{
				result = FPositionStack[FStackCur];
				FStackCur--;
			}
			else
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Reads the next token at the current position, fills FLastRead and, for control words,
		/// FLastKey, FLastParam and FLastDelimeter, then sets Position just past the token. Only a
		/// 100-byte window is read, so a longer token is cut at 100 characters. Example: at \fs24
		/// Hi it returns kwKeyWord with FLastKey \fs, FLastParam 24, FLastDelimeter a space,
		/// FLastRead \fs24 plus the space, and advances 6.
		/// </summary>
		protected internal EKkwType ReadNext()
		{
			EKkwType result;
			EkGetMem bufread = null;

			// kwNone comes back at the end of the data, for a NUL byte and for escapes not
			// classified below; Process and ProcessToStringList stop on it.
			result = EKkwType.kwNone;
			FLastRead = "";
			FLastKey = "";
			FLastParam = "";
			FLastDelimeter = "";

			if (FStream.Position < FSize)
            {
                try
                {
                    bufread = new EkGetMem(100); //буфер на 100 байт
                    long curpos = FStream.Position;
                    ushort rcount = (ushort)FStream.Read(bufread.Mem, 0, 100);
                    if (rcount > 0)
                    {
                        char readchr = bufread[0];
                        switch (readchr)
                        {
                            case '{':
                            result = EKkwType.kwOpen;
                            FLastRead = "{";
                            break;
                            case '}':
                            result = EKkwType.kwClose;
                            FLastRead = "}";
                            break;
                            case '\\':
                            if (rcount > 1)
                            {
                                 readchr = bufread[1]; 
                                // A backslash followed by a letter starts a control word: letters,
                                // an optional minus sign, digits, then one optional space that
                                // belongs to the word as its delimiter. Any other following
                                // character is left for the next call.
                                if (EkRtfBase.EkRtfBase.Letter(readchr))
                                {
                                    int bufindex = 2;
                                    FLastRead = "\\";
                                    // bufindex is the 1-based index of the next unread byte, so
                                    // bufread[bufindex - 1] is that byte; once the window is used
                                    // up readchr becomes '\0', which is neither letter nor digit
                                    // and ends each loop.
                                    while (EkRtfBase.EkRtfBase.Letter(readchr) && bufindex <= rcount)
                                    {
                                        FLastRead += readchr;
                                        bufindex++;
                                        if (bufindex <= rcount) readchr = bufread[bufindex - 1]; else readchr = '\0';
                                    }
                                    // FLastKey keeps the backslash and the letters only, which is
                                    // the form FindKeyWord looks up.
                                    FLastKey = FLastRead;
                                    if (readchr == '-' && bufindex <= rcount)
                                    {
                                        FLastParam += readchr;
                                        bufindex++;
                                        if (bufindex <= rcount) readchr = bufread[bufindex - 1]; else readchr = '\0';
                                    }
                                    while (EkRtfBase.EkRtfBase.Digit(readchr) && bufindex <= rcount)
                                    {
                                        FLastParam += readchr;
                                        bufindex++;
                                        if (bufindex <= rcount) readchr = bufread[bufindex - 1]; else readchr = '\0';
                                    }
                                    // FLastRead now holds letters, sign and digits, so the
                                    // Position update below steps over all of them.
                                    FLastRead += FLastParam;
                                    // A delimiter other than a space, such as ';' or a backslash,
                                    // is not consumed and becomes the next token.
                                    if (readchr == ' ')
                                    {
                                        FLastRead += ' ';
                                        FLastDelimeter = " ";
                                    }
                                    result = EKkwType.kwKeyWord;
                                }
                                else
                                        switch (readchr)
                                        {
                                            // \* marks the next word as an optional destination;
                                            // Process keeps it with the pending '{' in FPreWrite.
                                            case '*':
                                        result = EKkwType.kwKeyDest;
                                        FLastRead = "\\*";
                                        break;
                                            case '~':
                                            case '_':
                                            case '{':
                                            case '}':
                                            case '-':
                                            case '\\':
                                            result = EKkwType.kwKeyChar;
                                        FLastRead = "\\" + readchr;
                                        break;
                                            case '\''://hex char
                                            // A hex escape needs four characters, e.g. \'e9; with
                                            // fewer bytes left the partial text is returned as
                                            // kwNone.
                                            if (rcount > 3)
                                            {
                                            result = EKkwType.kwHexChar;
                                            FLastRead = "\\'" + bufread[2] + bufread[3];
                                            }
                                            else
                                            {
                                                result = EKkwType.kwNone;
                                                FLastRead = @"\'";
                                                if (rcount == 3)
                                                {
                                                    FLastRead += bufread[2];
                                                }
                                            }
                                            break;
                                        default:
                                            result = EKkwType.kwNone;
                                            FLastRead = "\\" + readchr;
                                            break;
                                        }
                            }
                            else
                            {
                                result = EKkwType.kwNone;
                                FLastRead = "\\";
                            }
                            break;
                        case ' ':
                        case '\r':
                        case '\n':
                        case '\t':
                            result = EKkwType.kwChar;
                            FLastRead = readchr + "";
                            break;
                        case '\0':
                            result = EKkwType.kwNone;
                            FLastRead = "";
                            break;
                        default:
                            result = EKkwType.kwChar;
                            FLastRead = readchr + "";
                            break;
                        }
                        // Advances by the token's character count rather than by the bytes read,
                        // so the rest of the window is read again by the next call.
                        FStream.Position = curpos + FLastRead.Length;
                    }
                }
                finally
                {
                    if (bufread != null) bufread.Dispose();
                }
            }
			return result;
		}

		/// <summary>
		/// Reads overlapping windows of BufSize + length - 1 bytes and steps back length - 1 after
		/// each window that does not reach the end, so a match across a window edge is still found.
		/// Example: for a 5-character string each read takes 1004 bytes and the next read starts
		/// 1000 further on; a match at offset 10 of the second window leaves Position at start +
		/// 1000 + 10, on the match's first character.
		/// </summary>
		protected internal bool SeekStr(string SubStr)
		{
			//поиск строки SubStr 
			//используется буфер размером BufSize в байтах (BufSize)
			//поиск начинается с текущей позиции входного файла поток[FPos]
			//возвращает true если подстрока найдена
			//при этом позиция в поток[FPos] остаётся сдвинутой к месту вхождения подстроки
			//при false - возвращает позицию на исходное место
			
			int blocknum = -1;
			int numofchars = SubStr == null ? 0 : SubStr.Length;
			bool DidFind = false;
			long oldpos = FStream.Position;
			int BufSize = 1000;
			// A null or empty string, or one longer than the data, returns false without moving
			// the stream.
			if ((numofchars == 0) || (FSize < numofchars))
				return false;
			else
			{
				EkGetMem bufread = new EkGetMem(BufSize + numofchars - 1);
				int buframeoffset = 0;
				while ((!DidFind) && (FStream.Position < FSize))
				{
					blocknum++;
					int rcount = FStream.Read(bufread.Mem, 0, BufSize + numofchars - 1);
					buframeoffset = 0;
					// Only offsets with room for the whole string in the bytes actually read are
					// tested; the last few offsets are tried again at the start of the next
					// window.
					while (buframeoffset+numofchars-1 < rcount)
					{
						if (SubStr[0] == bufread[buframeoffset])
						{
							DidFind = true;
							for (int charindex = 1; charindex <= numofchars - 1; charindex++)
							{
								if (SubStr[0 + charindex] != bufread[buframeoffset + charindex])
								{
									DidFind = false;
									break;
								}
							}
							if (DidFind)
							{
								break;
							}
						}
						buframeoffset++;
					}
					//перезаписать позицию входного потока
					if (FStream.Position < FSize)
						FStream.Position -= numofchars - 1;
				}
				bufread.Dispose();
				if (DidFind)
					FStream.Position=oldpos+blocknum*BufSize+buframeoffset;
				else
					FStream.Position=oldpos;
				return DidFind;
			}
		}

		/// <summary>
		/// Collects the group starting at the current Position, which must be its '{', into Buffer
		/// and leaves Position just after the matching '}'. It reads 500-byte blocks into SBlock
		/// and counts brace depth until the depth is back to zero, then joins the blocks. If the
		/// first byte is not '{' the depth is already zero after it, giving a one-character group.
		/// An unclosed group moves Position to the end and returns false with Buffer null.
		/// </summary>
		protected internal bool ReadGroup(ref EkGetMem Buffer, ref int Count)
		{
			// Прочитать группу посимвольно, пока не найдётся закрывающая скобка 
			// (учитывая, что есть ВЛОЖЕННЫЕ ГРУППЫ !!!) `}`
			// результат - 	Result - нет ошибок, Buffer - содержит текст считанного симвоьла,
			//				Count - его количество символов.
			int BufSize=500;
			bool Result=false;
			int LastBlock = -1;
			EkGetMem[] SBlock = null;
			int j=0;
			int k=0;
			char prevchar = ' ';
			int Bufferlen = 0;
			Count = 0;
			Buffer = null;

			if (FStream.Position < FSize)
			{
				try
                {
                    while (FStream.Position < FSize)
				    {
				    	Bufferlen = 0;
				    	
				    	EkGetMem tempbuf = new EkGetMem(BufSize);
				    	LastBlock++;
				    	Array.Resize(ref SBlock, LastBlock + 1);
				    	
				    	SBlock[LastBlock]=tempbuf;
				    	k = FStream.Read(SBlock[LastBlock].Mem, 0, BufSize);
				    	do
				    	{
				    		char readchar = SBlock[LastBlock][Bufferlen];
				    		
				    		// A brace after a backslash is escaped text and does not change the
				    		// depth; prevchar carries across block boundaries, so an escape split
				    		// between two blocks is still recognised.
				    		if ((readchar == '{') && (prevchar != '\\')) j++;
				    		if ((readchar == '}') && (prevchar != '\\')) j--;
				    		
				    		Bufferlen++;
				    		// An escaped backslash resets prevchar, so in \\{ the brace counts,
				    		// because the backslash before it is itself escaped.
				    		prevchar = (prevchar == '\\' && readchar == '\\') ? ' ' : readchar; //"\\" - не экранирует следующий символ
				    	} while (!((j<=0) || (Bufferlen==BufSize) ||(Bufferlen == k)));
				    	if (j<=0) break;
				    }
				    if ((j == 0) && (k != 0))
				    	{ //Группа прочитана, вычислить её размер
				    		// The last read went k - Bufferlen bytes past the closing brace;
				    		// stepping back leaves the next token right after the group.
				    		FStream.Position -= k - Bufferlen; //переместить назад входной поток!!!
				    		// All earlier blocks are full, so two full blocks plus 200 bytes in
				    		// the third give 2 * 500 + 200 = 1200.
				    		Count = LastBlock * BufSize + Bufferlen; //пересчитать размер группы
				    		Buffer = new EkGetMem(Count + 1);
				    		
				    		for (int i = 0; i <= LastBlock - 1; i++)
				    			Array.Copy(SBlock[i].Mem,0,Buffer.Mem,i*BufSize, BufSize);
				    		Array.Copy(SBlock[LastBlock].Mem,0,Buffer.Mem,LastBlock*BufSize,Bufferlen);
				    		// The extra slot ends the text with a NUL; the list readers copy up to
				    		// Count inclusive, and their nested tokenizer stops on that NUL as
				    		// kwNone.
				    		Buffer[Count]='\0';
				    		Result=true;
				    	}
				    	else
				    		FStream.Position = FSize; //ошибка - группа не закрыта, пропустить её до конца потока
                }
                finally
                {
                    foreach (EkGetMem mem in SBlock) mem.Dispose();
                }
            }
			return Result;
		}

		/// <summary>
		/// Runs the same depth scan as ReadGroup with one reused 1000-byte buffer and keeps
		/// nothing. It expects Position at a '{', leaves it just after the matching '}' and returns
		/// true; if the group never closes, Position is left at the end of the data and false is
		/// returned.
		/// </summary>
		protected internal bool SkipGroup()
		{
			 //пропустить группу во входном потоке до завершения - '}'
			bool Result = false;
			int j = 0;
			int k = 0;
			char prevchar = ' ';
			int Bufferlen = 0;

			int BufSize = 1000;
			EkGetMem Buf = null;

			if (FStream.Position < FSize)
			{
				try
                {
                    Buf = new EkGetMem(BufSize);
				    while (FStream.Position < FSize)
				    {
				        Bufferlen = 0;
				        k = FStream.Read(Buf.Mem, 0, BufSize);
				        do
				        {
				        	char readchar = Buf[Bufferlen];
				        	if ((readchar == '{') && (prevchar != '\\')) j++;
				        	if ((readchar == '}') && (prevchar != '\\')) j--;
				        	Bufferlen++;
				        	prevchar = (prevchar == '\\' && readchar == '\\') ? ' ' : readchar;
				        } while (!((j<=0) ||(Bufferlen==BufSize) || (Bufferlen == k)));
				        if (j<=0) break;
				    }
				    if ((j == 0) && (k != 0))
				    { //Группа прочитана, вычислить её размер
				    	FStream.Position = FStream.Position - (k - Bufferlen); //переместить назад входной поток!!!
				    	Result = true;
				    }
                }
                finally
                {
                    if (Buf != null) Buf.Dispose();
                }
            }
			return Result;
		}

		/// <summary>
		/// Copies the group starting at the current '{' unchanged into FOutStream. A first depth
		/// scan finds the group's length, then Position is rewound to the start and exactly that
		/// many bytes go through CopyStream, so numbers inside a saved group are not remapped. An
		/// unclosed group writes nothing and returns false.
		/// </summary>
		protected internal bool SaveGroup()
		{
			//сохранить группу во внутреннем файле
			bool Result = false;
			int BlockSize = 1000;
			int j = 0;
			int k = 0;
			char prevchar = ' ';
			int Block = -1;
			int Bufferlen = 0;
			if (FStream.Position < FSize)
			{
				int prevpos = (int)FStream.Position;
				EkGetMem buf = null;
				try
				{
					buf = new EkGetMem(BlockSize);
					while (FStream.Position < FSize)
					{
						Bufferlen = 0;
						Block++;
						k = FStream.Read(buf.Mem, 0, BlockSize);
						do
						{
							char readchar = buf[Bufferlen];
							if ((readchar == '{') && (prevchar != '\\')) j++;
							if ((readchar == '}') && (prevchar != '\\')) j--;
							Bufferlen++;
							prevchar = (prevchar == '\\' && readchar == '\\') ? ' ' : readchar;
						} while (!((j<=0) ||(Bufferlen==BlockSize) ||(Bufferlen == k)));
						if (j<=0) break;
					}
					if ((j == 0) && (k != 0))
					{ //Группа прочитана, вычислить её размер
						FStream.Position = prevpos;
						// Block counts the full blocks before the last one, so Block 1 and
						// Bufferlen 30 copy 1030 bytes, both braces included.
						EkRtfBase.EkRtfBase.CopyStream(FStream, FOutStream, Block * BlockSize + Bufferlen);
						Result = true;
					}
				}
				finally
				{
					if (buf != null) buf.Dispose();
				}
			}
			return Result;
		}

		/// <summary>
		/// Binary search for FLastKey in EkRtfStream.kwtable, returning its index or -1. The key is
		/// lowercased and keeps its backslash, so entries must be lowercase with the backslash and
		/// sorted in the order string.CompareTo gives. Bounds move to m rather than m ± 1, and the
		/// loop stops once they are adjacent or equal, after which both ends are checked.
		/// </summary>
		protected internal int FindKeyWord()
		{
			int Result = -1;
			string l_lastkey = FLastKey.ToLower();
			int l = 0;
			int r = EkRtfStream.kwtable.Length - 1;
			while (true)
			{
				// The midpoint is rounded with decimal Math.Round, which rounds halves to even:
				// l=0, r=5 gives 2.5 → 2, while l=0, r=3 gives 1.5 → 2.
				int m = (int) (l + Math.Round(((r-l) / 2.0M)));
				string readkeyword = EkRtfStream.kwtable[m].n;
				int cmp = l_lastkey == readkeyword ? 0 : l_lastkey.CompareTo(readkeyword);
				if (cmp == 0)
				{
					l = m;
					break;
				}
				if (cmp < 0)
					r = m;
				else
					l = m;
				if ((r - l) < 2 )
					break;
			}
			// Both ends of the final window are tested because the loop can stop before comparing
			// one of them, e.g. when l and r start out adjacent and the key is at r.
			if (l_lastkey == EkRtfStream.kwtable[l].n)
				Result = l;
			else if(l_lastkey == EkRtfStream.kwtable[r].n)
				Result = r;
			return Result;
		}

		/// <summary>
		/// Re-reads the \fonttbl group and adds each braced font entry to FontTable, then maps the
		/// default font number into FNewDefFont for \plain. Text outside inner braces, including
		/// the \fonttbl word itself, is passed over by the search for the next '{'. The returned
		/// value is that of the last pass only, and ProcessKeyWord does not use it for this action.
		/// </summary>
		protected internal bool ReadFontTable()
		{
			//перезаполняет FFontTable
			EkGetMem Buffer=null;
			int Count = 0;
			bool Result = ReadGroup(ref Buffer, ref Count);
			// Groups under 17 characters are rejected without parsing.
			if ((Result == false) || (Count < 17))
				Result = false;
			else
			{
				try
				{
					// Index 0 is the outer '{', so the search starts at 1.
					int i = 1;
					if (i < Count)
						//проигнорировать слово \fonttbl
						do
						{
							char readchar = new char();
							while ((i < Count) && (readchar != '{'))
							{
								readchar = Buffer[i];
								i++;
							}
							if (readchar == '{')
							{
								// Depth starts at 1 so the entry is copied through its own closing
								// '}', with nested groups such as a {\*\panose ...} part kept
								// inside it.
								int bracketcounter = 1;
								string tempstr = "{";
								while ((i < Count) && (bracketcounter > 0))
								{
									char currentchar = Buffer[i];
									tempstr += currentchar;
									if (currentchar == '{') bracketcounter++;
									if (currentchar == '}') bracketcounter--;
									i++;
								}
								Result = FontTable.AddNew(tempstr);
							}
							else
								Result = false;
						} while (i < Count);
					// FDefFont is set by ProcessSkipRun, proc 1, when that word comes before this
					// table; if it was not set, font 0 is taken as the default.
					if (FDefFont == "") FDefFont = "0"; //на случай отсутствия \deff в rtf-файле
					FNewDefFont = FontTable.Old2New(Convert.ToInt32(FDefFont)).ToString().Trim();
				}
				finally
				{
					Buffer.Dispose();
				}
			}
			return Result;
		}

		/// <summary>
		/// Re-reads the \colortbl group and adds each ';'-terminated entry to ColorTable with a
		/// running index from 0. Example: {\colortbl;\red255\green0\blue0;} gives entry 0 as ";"
		/// (the empty first color) and entry 1 as "\red255\green0\blue0;"; the trailing '}' has no
		/// ';' and is dropped.
		/// </summary>
		protected internal bool ReadColorTable()
		{
			//перезаполняет FColorTable
			EkGetMem buffer = null;
			int count = 0;
			bool success = ReadGroup(ref buffer, ref count);

			if ((success == false) || (count < 12))
				success = false;
			else
			{
				try
				{
					// Index 10 is the first character after the ten-character {\colortbl, so a
					// space after the word becomes part of entry 0.
					int pos = 10; //проигнорировать "{\colortbl"
					int colorindex=0;
					while (pos < count)
					{
						char readchar = ' ';
						string tempstr = "";
						while ((pos < count) && (readchar != ';'))
						{
							readchar = buffer[pos];
							tempstr += readchar;
							pos++;
						}
						if (readchar == ';')
						{
							// success reflects only the most recent AddNew.
							success = ColorTable.AddNew(colorindex, tempstr);
							colorindex++;
						}
					}
				}
				finally
				{
					buffer.Dispose();
				}
			}
			return success;
		}

		/// <summary>
		/// Re-reads the \stylesheet group and adds each braced style entry to StyleTable the same
		/// way ReadFontTable handles fonts, logging each entry through FOwner.PrintRTI.
		/// CorrectNewStyles runs only when the group was read and is at least 18 characters long,
		/// after all entries have been added.
		/// </summary>
		protected internal bool ReadStyleSheet()
		{
			bool success;
			FOwner.PrintRTI(@"Enter TEKStream.ReadStyleSheet");
			EkGetMem buffer = null;
			int count = 0;
			success = ReadGroup(ref buffer, ref count);
			if (success && (count >= 18))
			{
				try
				{
					int pos = 1;
					while (pos < count)
					{
						char readchar = ' ';
						while ((pos < count) && (readchar != '{'))
						{
							readchar = buffer[pos];
							pos++;
						}
						if (readchar == '{')
						{
							int bracketcounter = 1;
							string tempstr = "{";
							while ((pos < count) && (bracketcounter > 0))
							{
								char currentchar = buffer[pos];
								tempstr += currentchar;
								if (currentchar == '{') bracketcounter++;
								if (currentchar == '}') bracketcounter--;
								pos++;
							}
							FOwner.PrintRTI(tempstr);
							success = StyleTable.AddNew(tempstr);
						}
						else
							success = false;
					}
				}
				finally
				{
					buffer.Dispose();
				}
				StyleTable.CorrectNewStyles();
			}
			FOwner.PrintRTI(@"Exit TEKStream.ReadStyleSheet");
			return success;
		}

		/// <summary>
		/// Replaces the number after the first qualifying occurrence of tag in s, compared without
		/// case, with NewID. Positions are 1-based, as with EkRtfBase.Pos and Copy, so s[p - 1] is
		/// the character at position p. An occurrence qualifies only when followed by '-', '+', '.'
		/// or a digit, which keeps \ls from matching inside \lsdlocked. If none qualifies, s is
		/// unchanged. Example: tag \ls in \lsdlocked0\ls3 skips the first hit and turns \ls3 into
		/// \ls7 for NewID 7.
		/// </summary>
		protected internal void ReplaceIDForTag(ref string s, string tag, string NewID)
		{
			//выделить tag в строке s
			//заменить его номер NewID - и не забыть про признак отрицательного номера - "-"
			string tempstr = s.ToUpper(); //при поиске игорируем регистр
			tag = tag.ToUpper();
			int slen = s.Length;
			int fromstart = EkRtfBase.EkRtfBase.Pos(tag, tempstr);
			int tagstart = fromstart;
			bool mustbeok = false;
			// Scans forward one position at a time from the first hit until an occurrence with a
			// number after it is found.
			for (; ((0 < tagstart) && (tagstart < slen)); tagstart++)
			{
				// With tagstart 1-based, the 0-based index tagstart + tag.Length - 1 is the
				// character right after the tag.
				char nextchar = tempstr[tagstart + tag.Length - 1];
				if (EkRtfBase.EkRtfBase.Copy(tempstr, tagstart, tag.Length) == tag)
				{
					if ((nextchar == '-') || (nextchar == '+') || (nextchar == '.') || ((nextchar >= '0') && (nextchar <= '9')))
					{
						mustbeok = true;
						break;
					}

				}
				mustbeok = false;
			}
			if (!mustbeok) tagstart = 0;
			string newstr = "";
			if (tagstart > 0)
			{
				tagstart = tagstart + tag.Length;
				int currpos = tagstart;
				char readchar = s[currpos - 1];
				// Steps over the whole old number, sign and decimal point included; currpos ends
				// on the first character after it.
				while (true)
				{
					if (readchar != '-' && readchar != '+' && readchar != '.' && (readchar < '0' || readchar > '9'))
					{
						break;
					}

					currpos++;
					if (currpos <= slen) readchar = s[currpos - 1]; else readchar = '\0';
				}
				if (currpos > tagstart)
				{
					// Keeps everything before and after the old number, so only this one number
					// changes.
					newstr = 
						EkRtfBase.EkRtfBase.Copy(s, 1, tagstart - 1) + NewID;
					if (currpos <= slen)
						newstr += EkRtfBase.EkRtfBase.Copy(s, currpos, slen - currpos + 1);
					s = newstr;
				}
			}
		}

		/// <summary>
		/// Merges one \list entry from the inserted file into the owner's list table. Unless
		/// eoUniqueLists is set, it first looks for a list with the same StrForCompare (the text
		/// without \listid and \listtemplateid) among the owner's document lists, then among lists
		/// added earlier; on a match the inserted IDs are mapped to that list's IDs and nothing is
		/// added. Otherwise each ID is kept if the owner does not use it yet, or replaced by a new
		/// one, rewritten in s, and the list is added as new. An existing mapping for an old ID is
		/// never overwritten.
		/// </summary>
		protected internal void ProcessListStringToMainDoc(string s, string ListTemplateID, 
			string ListID, string ListName, string StrForCompare)
        {
            FOwner.PrintRTI(@"Enter TEKStream.ProcessListStringToMainDoc");
            //перебрать (не сохраняя) имеющиеся списки в основном документе
            //поиск по строке сравнения!AND!по имени списка если они отличны
            //если список нашли - то запомнить - обновить ListsID ListTemplateID в FListTemplateIDRepl и FListsIDRepl
            //если не нашлни - то - заменить (если требуется) номера ListsID ListTemplateID и записать
            //список изменений в FOwner.
            //В конце процедуры перезаписать изменения ListsID ListTemplateID в FListTemplateIDRepl и FListsIDRepl - 
            //и вернуться!!!
            //!!! если задана настройка - уникальные списки - то - поиск не нужен - новые списки просто
            //записывать в FOwner - а из них уже читать как из обычных списков
            int iFindInDoc = -1;
            int iFindInNew = -1;
            int newidList = 0;
            int newidTemplate = 0;
            if (FOwner.eoUniqueLists==false)
            {
				int count1 = FOwner.RTFListTable.List.Count;
				for (int i = 0; i <= count1 - 1; i++)
                    if (((EkRTFListObject)FOwner.RTFListTable.ListObj[i]).StrForCompare == StrForCompare)
                    {
                        iFindInDoc=i; break;
                    }
                if (iFindInDoc==-1)
                {
					int count2 = FOwner.RTFListTable.ListNew.Count;
					for (int i = 0; i <= count2 - 1; i++)
                        if (((EkRTFListObject)FOwner.RTFListTable.ListNewObj[i]).StrForCompare == StrForCompare)
                        {
                            iFindInNew = i; break;
                        }
                }
                if (iFindInDoc>-1)
                {
                    newidList=Convert.ToInt32(((EkRTFListObject)FOwner.RTFListTable.ListObj[iFindInDoc]).ListID);
                    newidTemplate = Convert.ToInt32(((EkRTFListObject)FOwner.RTFListTable.ListObj[iFindInDoc]).ListTemplateID);
                }
                else
                    if (iFindInNew > -1)
                    {
                        newidList = Convert.ToInt32(((EkRTFListObject)FOwner.RTFListTable.ListNewObj[iFindInNew]).ListID);
                        newidTemplate = Convert.ToInt32(((EkRTFListObject)FOwner.RTFListTable.ListNewObj[iFindInNew]).ListTemplateID);
                    }
            }
            if (((iFindInDoc>-1) || (iFindInNew>-1)) && (FOwner.eoUniqueLists==false))
            {
                FOwner.PrintRTI(@"Замена ListID         =" + ListID + @" на " + Convert.ToString(newidList));
                FOwner.PrintRTI(@"Замена ListTemplateID =" + ListTemplateID + @" на " + Convert.ToString(newidTemplate));
                if (FListIDRepl.Exists(Convert.ToInt32(ListID))==false)
                    FListIDRepl.AddRepl(Convert.ToInt32(ListID), newidList);
                if (FListTemplateIDRepl.Exists(Convert.ToInt32(ListTemplateID))==false)
                    FListTemplateIDRepl.AddRepl(Convert.ToInt32(ListTemplateID),newidTemplate);
            }
            else
            {
                FOwner.PrintRTI(@"Добавление нового стиля \list в FListNew");
                //определить новые ID
                int NewListId;
                // Example: an inserted \listid 5 that the owner does not use stays 5; if 5 is
                // taken, GetNewListID supplies the number, and FListIDRepl maps 5 to it for the
                // \listoverride pass.
                if (FOwner.RTFListTable.ExistsListID(Convert.ToInt32(ListID)) == false)
                    NewListId = Convert.ToInt32(ListID);
                else
                    NewListId = FOwner.RTFListTable.GetNewListID();
				if (FListIDRepl.Exists(Convert.ToInt32(ListID)) == false)
					FListIDRepl.AddRepl(Convert.ToInt32(ListID), NewListId);
				int NewListTemplateId;
                if (FOwner.RTFListTable.ExistsListTemplateID(Convert.ToInt32(ListTemplateID))==false)
                    NewListTemplateId = Convert.ToInt32(ListTemplateID);
                else
                    NewListTemplateId = FOwner.RTFListTable.GetNewListTemplateID();
                if (FListTemplateIDRepl.Exists(Convert.ToInt32(ListTemplateID))==false)
                    FListTemplateIDRepl.AddRepl(Convert.ToInt32(ListTemplateID), NewListTemplateId);
                //записать в FListNew 
                //заменить все listids,listtemplateids на новые
                ReplaceIDForTag(ref s, @"\listid", Convert.ToString(NewListId));
                ReplaceIDForTag(ref s,@"\listtemplateid",Convert.ToString(NewListTemplateId));
                FOwner.PrintRTI(s);
                FOwner.RTFListTable.AddListString(true,s,Convert.ToString(NewListTemplateId),
                    Convert.ToString(NewListId),"",StrForCompare);
                FOwner.PrintRTI("NewListID = " + Convert.ToString(NewListId) + " NewListTemplateID = "+
                    Convert.ToString(NewListTemplateId));
            }
            FOwner.PrintRTI(@"Exit TEKStream.ProcessListStringToMainDoc");
        }
        
		/// <summary>
		/// Parses the inserted file's \listtable group. A nested EkStream tokenizes the group text
		/// into flpmeminput, picture bullets are merged into the owner's picture list, then each
		/// \list entry has its font, color and picture numbers remapped and goes to
		/// ProcessListStringToMainDoc. FontTable and ColorTable must already be filled, and the
		/// FListIDRepl built here is read later by ReadListOverrideTable.
		/// </summary>
		protected internal bool ReadListTable()
		{
			EkGetMem Buffer=null;
			FOwner.PrintRTI(@"Enter EKStream.ReadListTable");
			int Count = 0;
			bool Result = ReadGroup(ref Buffer, ref Count);
			// A group under 13 characters returns the read result without any list processing.
			if ((Result == false) || (Count < 13)) return Result;
			EkStream ListParser = null;
			List<string> PictStrings = null;
			List<string> ColorKeyWords = new List<string>();
			Stream RTFListTableStream=null;
			string s="";
			//выделить группу для работы в таблице строк и послать ее в ListParser
			for (int i = 0; i <= Count; i++)
				s += Buffer[i];
			// Encoding.ASCII writes '?' for any character above 127.
			RTFListTableStream = new MemoryStream(Encoding.ASCII.GetBytes(s));
			RTFListTableStream.Seek(0, SeekOrigin.Begin);
			// The nested parser has its own position stack and tables; only its token list is
			// used, and it is disposed at the end.
			ListParser = new EkStream(FOwner, RTFListTableStream);
			//заполнить ListParser до конца
			List<string> flpmeminput = new List<string>();
			PictStrings = new List<string>();
			if (ListParser.ProcessToStringList(ref flpmeminput))
			{
				//извлечь списочки пиктуре в отдельную таблицу строк 
				int i = EkRtfBase.EkRtfBase.Pos("\\LISTPICTURE", s.ToUpper()); //есть пикчии!
				// Picture groups are collected only when \listpicture occurs in the group text.
				if (i > 0)
				{
					FOwner.PrintRTI(@"-- разбор listpicture во вставляемом файле---");
					int bracketscounter = 0;
					string curreaditem = "";
					int picturebcount = 0;
					string CurrentPictStr = "";
					bool WriteAllToString = false;
					for (int j = 0; j <= flpmeminput.Count-1; j++)
					{
						curreaditem = flpmeminput[j];
						string curreaditemupp = curreaditem.ToUpper();
						if (curreaditem=="{") bracketscounter++;
						if (curreaditem=="}")
						{
							if (WriteAllToString && (picturebcount==bracketscounter))
							{
								FOwner.PrintRTI(@"CurrentPictStr=" + CurrentPictStr);
								PictStrings.Add(CurrentPictStr);
								WriteAllToString = false;
								picturebcount = 0;
								CurrentPictStr = "";
							}
							bracketscounter--;
						}
						// A picture starts at a \shppict token preceded by \* and {. Its text runs
						// from \* up to, but not including, the '}' that closes that group, so
						// {\*\shppict{\pict...}} gives \*\shppict{\pict...}.
						if ((curreaditemupp.Trim()==@"\SHPPICT")&&(j>1)&&(WriteAllToString==false)
							&&(flpmeminput[j-1]=="\\*")&&(flpmeminput[j-2]=="{"))
						{
							CurrentPictStr="\\*";
							WriteAllToString = true;
							picturebcount = bracketscounter;
						}
						if (WriteAllToString) CurrentPictStr += curreaditem;
					}
					//теоретически - PictStrings - набор строчек рисунков!
					//а теперь вставить эти строчки в таблицу списочков FPictList основного документа FOwner
					for (int j = 0; j <= PictStrings.Count-1; j++)
					{
						// j is the picture's number inside the inserted file, which is what
						// \levelpicture refers to below.
						int NewPictIdx = j;
						int PictIdx = FOwner.RTFListTable.PictList.IndexOf(PictStrings[j]);
						FOwner.PrintRTI(@"Поиск в основном документе NewPictIdx=" + Convert.ToString(PictIdx));
						if (PictIdx == -1)
						{
							PictIdx = FOwner.RTFListTable.PictListNew.IndexOf(PictStrings[j]);
							FOwner.PrintRTI(@"Поиск в добавленных NewPictIdx=" + Convert.ToString(PictIdx));
							// The combined numbering puts PictListNew after PictList, so with 3
							// entries in PictList, index 1 in PictListNew becomes 4. A picture
							// found in neither list is appended, so equal pictures share one
							// number.
							if (PictIdx > -1) PictIdx = PictIdx + FOwner.RTFListTable.PictList.Count;
						}
						if (PictIdx == -1)
						{
							FOwner.RTFListTable.PictListNew.Add(PictStrings[j]);
							PictIdx = FOwner.RTFListTable.PictListNew.Count - 1;
							FOwner.PrintRTI(@"FOwner.RTFListTable.PictListNew.Add");
							PictIdx = PictIdx + FOwner.RTFListTable.PictList.Count;
						}
						FPictListRepl.AddRepl(NewPictIdx, PictIdx);
						FOwner.PrintRTI(@"CurPictIdx=" + Convert.ToString(NewPictIdx) + @" NewPictIdx=" + Convert.ToString(PictIdx));
					}
				}

				//добавлять в таблицу списков элементы из вставляемого файла!
				//заменять в списках вхождения \ilvl \ls \leveltext если есть вхождение
				FOwner.PrintRTI(@"-- разбор списка \list ---во вставляемом файле--");
				int scobcounter = 0;
				string lsearch = "";
				int ClosureLevel = 0;
				string ListID="";
				string ListTemplateID="";
				string ListName="";
				string CurrentListStr = "";
				string CurrentListStrForCmp = "";
				bool WriteAll = false;

				ColorKeyWords.Clear();
				// Keywords whose number is a color index; each is rewritten through ColorTable
				// below.
				ColorKeyWords.Add(@"\CB");
				ColorKeyWords.Add(@"\CF");
				ColorKeyWords.Add(@"\BRDRCF");
				ColorKeyWords.Add(@"\CBPAT");
				ColorKeyWords.Add(@"\CFPAT");
				ColorKeyWords.Add(@"\CHCBPAT");
				ColorKeyWords.Add(@"\CHCFPAT");
				ColorKeyWords.Add(@"\PNCF");
				ColorKeyWords.Add(@"\ULC");

				for (int j = 0; j <= flpmeminput.Count-1; j++)
				{
					lsearch = flpmeminput[j];
					string lsearchupp = lsearch.ToUpper();
					// scobcounter is the current brace depth; ClosureLevel holds the depth of the
					// group containing \list, so the '}' met at that depth ends the list.
					if (lsearch=="{") scobcounter++;
					if (lsearch=="}")
					{
						// The closing brace itself is not appended, because WriteAll is cleared
						// before the append below; the stored list text starts at \list and has no
						// outer braces.
						if (WriteAll&&(ClosureLevel==scobcounter)) //конец группы
						{
							FOwner.PrintRTI(@"**}*******");
							FOwner.PrintRTI(@"ListID=" + ListID);
							FOwner.PrintRTI(@"ListTemplateID=" + ListTemplateID);
							FOwner.PrintRTI(@"CurrentListStr=" + CurrentListStr);
							FOwner.PrintRTI(@"CurrentListStrForCmp=" + CurrentListStrForCmp);

							ProcessListStringToMainDoc(CurrentListStr,ListTemplateID,ListID,ListName,CurrentListStrForCmp);
							WriteAll=false;
							ClosureLevel=0;
							ListID="";
							ListTemplateID="";
							ListName="";
							CurrentListStr="";
							CurrentListStrForCmp="";
						}
						scobcounter--;
					}
					// Tokens keep their delimiter, so only a \list token with no space after it
					// matches. A second \list before the closing brace sends the previous list on
					// first.
					if (lsearchupp==@"\LIST") //начало группы
					{
						if (WriteAll)  //нашли слово \LIST при незавершенной обработке предыдущего
						{
							FOwner.PrintRTI(@"**\LIST*******");
							FOwner.PrintRTI(@"ListID=" + ListID);
							FOwner.PrintRTI(@"ListTemplateID=" + ListTemplateID);
							FOwner.PrintRTI(@"CurrentListStr=" + CurrentListStr);
							FOwner.PrintRTI(@"CurrentListStrForCmp=" + CurrentListStrForCmp);
							//тут - надо сформировать и записать список! и очистить все чтоб можно 
							//было читать дальше из файла

							ProcessListStringToMainDoc(CurrentListStr,ListTemplateID,ListID,ListName,CurrentListStrForCmp);
							ListID="";
							ListTemplateID="";
							ListName="";
							CurrentListStr="";
							CurrentListStrForCmp="";
						}
						WriteAll = true;
						ClosureLevel = scobcounter;
					}
					if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 15) == @"\LISTTEMPLATEID")//15
					{
						// Takes the text after the 15-character keyword and trims the delimiter
						// space, e.g. \listtemplateid-1234 gives -1234.
						ListTemplateID = EkRtfBase.EkRtfBase.Copy(lsearch, 16, lsearch.Length - 15).Trim();//16
					}
					if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 7) == @"\LISTID")
					{
						ListID = EkRtfBase.EkRtfBase.Copy(lsearch, 8, lsearch.Length - 7).Trim();
					}
					if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 13) == @"\LEVELPICTURE")
					{
						// Remaps a picture bullet number through the FPictListRepl built above;
						// the rebuilt token drops its delimiter space.
						string OldID = EkRtfBase.EkRtfBase.Copy(lsearch, 14, lsearch.Length - 13).Trim();
						string NewID = Convert.ToString(FPictListRepl.Old2New(Convert.ToInt32(OldID))).Trim();
						FOwner.PrintRTI(@"Замена \levelpictureID: было  " + lsearch);
						lsearch = @"\levelpicture" + NewID;
						lsearchupp = lsearch.ToUpper();
						FOwner.PrintRTI(@"Замена \levelpictureID: стало " + lsearch);
					}
					if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 2) == @"\F")
						if (lsearchupp[2] < 'A' || lsearchupp[2] > 'Z')
						{
							int OldID1 = Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(lsearch, 3, lsearch.Length - 2).Trim());
							int NewID1 = FontTable.Old2New(OldID1);
							FOwner.PrintRTI(@"Замена \F было  " + lsearch);
							lsearch = @"\f" + Convert.ToString(NewID1).Trim();
							lsearchupp = lsearch.ToUpper();
							FOwner.PrintRTI(@"Замена \F стало " + lsearch);
						}
					if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 4) == @"\PNF")
						if (lsearchupp[4] < 'A' || lsearchupp[4] > 'Z')
						{
							{
								int OldID1 = Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(lsearch, 5, lsearch.Length - 4).Trim());
								int NewID1 = FontTable.Old2New(OldID1);
								FOwner.PrintRTI(@"Замена \PNF было  " + lsearch);
								lsearch = @"\pnf" + Convert.ToString(NewID1).Trim();
								lsearchupp = lsearch.ToUpper();
								FOwner.PrintRTI(@"Замена \PNF стало " + lsearch);
							}
						}

					// Each prefix must be followed by a non-letter, so \cb does not catch \cbpat3;
					// the \cbpat entry does, and rewrites it as \cbpat plus the new index.
					for (int ii = 0; ii < ColorKeyWords.Count; ii++)
					{
						int iil = ColorKeyWords[ii].Length;
						if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, iil) == ColorKeyWords[ii])
							if (lsearchupp[iil+1-1]<'A' ||lsearchupp[iil+1-1]>'Z')
							{
									int OldID1 = Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(lsearch, iil+1, lsearch.Length - iil).Trim());
									int NewID1 = ColorTable.Old2New(OldID1);
									FOwner.PrintRTI(@"Замена " + ColorKeyWords[ii] + @" было  " + lsearch);
									lsearch = ColorKeyWords[ii].ToLower() + 
										Convert.ToString(NewID1).Trim();
									lsearchupp = lsearch.ToUpper();
									FOwner.PrintRTI(@"Замена " + ColorKeyWords[ii] + @" стало " + lsearch);
								}
					}

					// CurrentListStr is the list as it will be stored; CurrentListStrForCmp leaves
					// out the \listtemplateid and \listid tokens, so lists that differ only in
					// their IDs compare equal.
					if (WriteAll) CurrentListStr = CurrentListStr + lsearch;
					if (WriteAll)
						if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 15) != @"\LISTTEMPLATEID"
							&& EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 7) != @"\LISTID")
							CurrentListStrForCmp = CurrentListStrForCmp + lsearch;
				}
			}
			else
			{
				FOwner.PrintRTI(@"EKStream.ReadListTable - Can't process list table "
								+ @"from input stream");
				throw new Exception("EKStream.ReadListTable - Can't process list table from input stream");
			}
			if (RTFListTableStream != null) RTFListTableStream.Dispose();
			if (ListParser != null) ListParser.Dispose();
			flpmeminput.Clear();
			flpmeminput = null;
			if (PictStrings != null)
			{
				PictStrings.Clear();
				PictStrings = null;
			}
			Buffer.Dispose();
			ColorKeyWords.Clear();
			ColorKeyWords = null;
			FOwner.PrintRTI(@"Exit EKStream.ReadListTable");

			return Result;
		}

		/// <summary>
		/// Merges one \listoverride entry. Its \listid is first mapped through FListIDRepl, so
		/// ReadListTable must already have run for the same file. An override with the same
		/// StrForCompare and the same mapped list ID is looked for in the owner's document
		/// overrides, then in ones added earlier; a match maps the inserted \ls number to the
		/// existing one. Otherwise the owner supplies a new \ls number, \listid and \ls are
		/// rewritten in s, and the override is added as new.
		/// </summary>
		protected internal void ProcessListOvrStringToMainDoc(string s, string ListID, string LsID, string StrForCompare)
		{
			FOwner.PrintRTI(@"Enter TEKStream.ProcessListOvrStringToMainDoc");

			//заменить номер списка ListID на соответствующий ранее замененный
			int NewId1 = FListIDRepl.Old2New(Convert.ToInt32(ListID));
			int iFind1 = -1;
			int iFind2 = -1;
			int NewId2 = 0;
			//найти такой: сравнить строку и номер списка
			for (int i = 0; i <= FOwner.RTFListTable.ListOverride.Count - 1; i++)
			{
				if (((EkRTFListOverrideObject)FOwner.RTFListTable.ListOverrideObj[i]).StrForCompare == StrForCompare
					&& Convert.ToInt32(((EkRTFListOverrideObject)FOwner.RTFListTable.ListOverrideObj[i]).ListID) == NewId1)
				{
					iFind1 = i;
					NewId2 = Convert.ToInt32(((EkRTFListOverrideObject)FOwner.RTFListTable.ListOverrideObj[i]).LsID);
					break;
				}
			}
			if (iFind1 == -1) //нет - поиск в добавленных
			{
				for (int i = 0; i <= FOwner.RTFListTable.ListOverrideNew.Count - 1; i++)
				{
					if (((EkRTFListOverrideObject)FOwner.RTFListTable.ListOverrideNewObj[i]).StrForCompare == StrForCompare
							&& Convert.ToInt32(((EkRTFListOverrideObject)FOwner.RTFListTable.ListOverrideNewObj[i]).ListID) == NewId1)
					{
						iFind2 = i;
						NewId2 = Convert.ToInt32(((EkRTFListOverrideObject)FOwner.RTFListTable.ListOverrideNewObj[i]).LsID);
						break;
					}
				}
			}
			if (iFind1 > -1 || iFind2 > -1)
			{
				FOwner.PrintRTI(@"Такой \listoverride уже есть, формируем таблицу замены LsID " + LsID + @" -> " + Convert.ToString(NewId2));
				//создать данные для добавления в таблицу замен FLsIDRepl
				FLsIDRepl.AddRepl(Convert.ToInt32(LsID), NewId2);
			}
			else //даже в добавленных нету - надо добавить - найти новый номер - и записать
			{
				FOwner.PrintRTI(@"Добавляем новый \listoverride");
				int LSIDnum = FOwner.RTFListTable.GetNewLsID();
				ReplaceIDForTag(ref s, @"\listid", Convert.ToString(NewId1));
				ReplaceIDForTag(ref s, @"\ls", Convert.ToString(LSIDnum));
				FOwner.RTFListTable.AddListOverrideString(true, s, Convert.ToString(NewId1), 
					Convert.ToString(LSIDnum), StrForCompare);
				FOwner.PrintRTI(s);
				FOwner.PrintRTI(@"ChangedListID=" + Convert.ToString(NewId1));
				FOwner.PrintRTI(@"GeneratedLsID=" + Convert.ToString(LSIDnum));
				FLsIDRepl.AddRepl(Convert.ToInt32(LsID), LSIDnum);
			}
			FOwner.PrintRTI(@"Exit TEKStream.ProcessListOvrStringToMainDoc");
		}
		
		/// <summary>
		/// Parses the \listoverridetable group the way ReadListTable parses lists: it tokenizes
		/// with a nested EkStream, cuts the tokens at each \listoverride group, picks out the
		/// \listid and \ls numbers and passes each entry to ProcessListOvrStringToMainDoc. The
		/// FLsIDRepl mappings it builds are later used for \ls words in the body.
		/// </summary>
		protected internal bool ReadListOverrideTable()
		{
			EkGetMem Buffer=null;
			FOwner.PrintRTI(@"Enter TEKStream.ReadListOverrideTable");
			FOwner.PrintRTI(@"-- разбор списка \listoverride --во вставляемом файле--");
			int Count = 0;
			bool Result = ReadGroup(ref Buffer, ref Count);
			// A group under 21 characters returns the read result unprocessed.
			if ((Result == false) || (Count < 21)) return Result;
			EkStream ListOverrideParser=null;
			Stream RTFListOverrideTableStream=null;
			string s="";
			//выделить группу для работы в таблице строк и послать ее в ListOverrideParser
			
			for (int i = 0; i <= Count; i++)
				s += Buffer[i];
			RTFListOverrideTableStream = new MemoryStream(Encoding.ASCII.GetBytes(s));
			RTFListOverrideTableStream.Seek(0, SeekOrigin.Begin);
			ListOverrideParser = new EkStream(FOwner, RTFListOverrideTableStream);
			//заполнить ListOverrideParser до конца
			List<string> flpmeminput = new List<string>();
			if (ListOverrideParser.ProcessToStringList(ref flpmeminput))
			{
				int scobcounter = 0;
				string lsearch = "";
				int ClosureLevel = 0;
				string ListID="";
				string LsID="";
				string CurrentListStr = "";
				string CurrentListStrForCmp = "";
				bool WriteAll = false;

				for (int i = 0; i <= flpmeminput.Count-1; i++)
				{
					lsearch=flpmeminput[i];
					string lsearchupp = lsearch.ToUpper();
					if (lsearch=="{") scobcounter++;
					if (lsearch=="}")
					{
						if (WriteAll && (ClosureLevel==scobcounter)) //конец группы
						{
							FOwner.PrintRTI(@"**}*******");
							FOwner.PrintRTI(@"ListID=" + ListID);
							FOwner.PrintRTI(@"LsID=" + LsID);
							FOwner.PrintRTI(@"CurrentListOvrStr=" + CurrentListStr);
							FOwner.PrintRTI(@"CurrentListOvrStrForCmp=" + CurrentListStrForCmp);

							ProcessListOvrStringToMainDoc(CurrentListStr,ListID,LsID,CurrentListStrForCmp);
							WriteAll=false;
							ClosureLevel=0;
							ListID="";
							LsID="";
							CurrentListStr="";
							CurrentListStrForCmp="";
						}
						scobcounter--;
					}
					if (lsearchupp==@"\LISTOVERRIDE") //начало группы
					{
						if (WriteAll)  //нашли слово \LISTOVERRIDE при незавершенной обработке предыдущего
						{
							FOwner.PrintRTI(@"**\LISTOVERRIDE*******");
							FOwner.PrintRTI(@"ListID=" + ListID);
							FOwner.PrintRTI(@"LsID=" + LsID);
							FOwner.PrintRTI(@"CurrentListOvrStr=" + CurrentListStr);
							FOwner.PrintRTI(@"CurrentListOvrStrForCmp=" + CurrentListStrForCmp);
							//тут - надо сформировать и записать список! и очистить все чтоб можно 
							//было читать дальше из файла

							ProcessListOvrStringToMainDoc(CurrentListStr,ListID,LsID,CurrentListStrForCmp);
							ListID="";
							LsID="";
							CurrentListStr="";
							CurrentListStrForCmp="";
						}
						WriteAll = true;
						ClosureLevel = scobcounter;
					}
					if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 7) == @"\LISTID")
						if (lsearchupp[7] < 'A' || lsearchupp[7] > 'Z')
						{
							ListID = EkRtfBase.EkRtfBase.Copy(lsearch, 8, lsearch.Length - 7).Trim();
						}
					// \ls must be followed by a non-letter, so \lsdlocked and similar words are
					// not read as the override number.
					if (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 3) == @"\LS")
						if (lsearchupp[3] < 'A' || lsearchupp[3] > 'Z')
						{
							LsID = EkRtfBase.EkRtfBase.Copy(lsearch, 4, lsearch.Length - 2).Trim();
						}

					if (WriteAll) CurrentListStr += lsearch;
					// The comparison text leaves out the numeric \ls and \listid tokens, so two
					// overrides that differ only in those numbers match.
					if (WriteAll)
						if ((EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 3) != @"\LS" || (lsearchupp[3] >= 'A' && lsearchupp[3] <= 'Z'))
							&& (EkRtfBase.EkRtfBase.Copy(lsearchupp, 1, 7) != @"\LISTID" || (lsearchupp[7] >= 'A' && lsearchupp[7] <= 'Z')))
							CurrentListStrForCmp += lsearch;
				}
			}
			else
			{
				FOwner.PrintRTI(@"EKStream.ReadListOverrideTable - Can't process list override table "
					+ @"from input stream");
				throw new Exception("EKStream.ReadListOverrideTable - Can't process "
					+ @"list override table from input stream");
			}
			if (RTFListOverrideTableStream != null) RTFListOverrideTableStream.Dispose();
			if (ListOverrideParser != null) ListOverrideParser.Dispose();
			flpmeminput.Clear();
			flpmeminput = null;

			Buffer.Dispose();
			FOwner.PrintRTI(@"Exit TEKStream.ReadListOverrideTable");
			return Result;

		}

		/// <summary>
		/// All output goes through here. Held-back text in FPreWrite, such as a pending '{' or
		/// '{\*', is written first and cleared, then s is written, both encoded with the owner's
		/// FWriteEncoding. A null or empty s writes only the held-back text.
		/// </summary>
		protected internal void Write(string s)
		{
			int len = FPreWrite == null ? 0 : FPreWrite.Length;
			byte[] stowrite;
			if (len > 0)
			{
				stowrite = FOwner.FWriteEncoding.GetBytes(FPreWrite);
				FOutStream.Write(stowrite, 0, stowrite.Length);
				FPreWrite = "";
			}
			len = s==null ? 0 : s.Length;
			if (len > 0)
			{
				stowrite = FOwner.FWriteEncoding.GetBytes(s);
				FOutStream.Write(stowrite, 0, stowrite.Length);
			}
		}

		/// <summary>
		/// proc 1 stores the \deff number for ReadFontTable; the word itself is not written.
		/// </summary>
		protected internal bool ProcessSkipRun(ushort proc)
		{
			bool Result = true;
			if (proc == 1) FDefFont = FLastParam; //deff - remember default font
			return Result;
		}

		/// <summary>
		/// Writes a control word whose number refers to one of the inserted file's tables, with the
		/// number mapped into the owner's numbering and the original delimiter kept. Example: with
		/// font 3 mapped to 12, \f3 followed by a space is written as \f12 and a space. Some cases
		/// also depend on FOwner.InTable or eoProcessLists, and proc values not listed write
		/// nothing.
		/// </summary>
		protected internal bool ProcessSaveChange(ushort proc)
		{
			bool r = true;
			switch (proc)
			{
				case 6:
					Write(@"\f" + FontTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				case 7:
					Write(@"\cb" + ColorTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				// Writes the word's own key, so this one case serves any keyword that takes a
				// color index.
				case 8:
					Write(FLastKey + ColorTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				case 9:
					Write(@"\s" + StyleTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				case 10:
					Write(@"\cs" + StyleTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				case 11:
					Write(@"\ds" + StyleTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				// \plain resets character formatting to the document default, so the inserted
				// file's default font, as mapped in FNewDefFont, is written after it.
				case 12: //plain
					Write(@"\plain\f" + FNewDefFont + FLastDelimeter);
					break;

				case 13:
					Write(@"\highlight" + ColorTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				case 14:
					if (FOwner.InTable)
						Write(@"\line" + FLastDelimeter);
					else
						Write(@"\row" + FLastDelimeter);
					break;

				case 15: //pnf
					Write(@"\pnf" + FontTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				// Inside a table every \pard gets \intbl so that the paragraph stays in the table.
				case 16: //pard
					if (FOwner.InTable)
						Write(@"\pard\intbl" + FLastDelimeter);
					else
						Write(@"\pard" + FLastDelimeter);
					break;

				// Inside a table this color word is dropped along with its delimiter.
				case 17:
					if (!FOwner.InTable)
						Write(FLastKey + ColorTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
							+ FLastDelimeter);
					else
					{
					}

					break;

				case 19:
					Write(@"\ts" + StyleTable.Old2New(Convert.ToInt32(FLastParam)).ToString().Trim()
						+ FLastDelimeter);
					break;

				// Without list processing the list word is dropped, and a space delimiter becomes
				// \r, so a control word written just before it still ends without adding a visible
				// space.
				case 22:
					if (FOwner.eoProcessLists)
						Write(FLastRead);
					else
					{
						if (FLastDelimeter == " ") Write("\r");
					}
					break;

				case 23:
					if (FOwner.eoProcessLists)
						Write(@"\ls" + Convert.ToString(FLsIDRepl.Old2New(Convert.ToInt32(FLastParam))).Trim()
							+ FLastDelimeter);
					else
					{
						if (FLastDelimeter == " ") Write("\r");
					}
					break;

				case 24:
					if (FOwner.eoProcessLists)
						Write(@"\ilvl" + FLastParam.Trim() + FLastDelimeter);
					else
					{
						if (FLastDelimeter == " ") Write("\r");
					}
					break;
			}
			return r;
		}

		/// <summary>
		/// proc 18 handles \par: FLastParPosition and FLastParDelimeter record where it starts in
		/// FOutStream and which delimiter it had. The position is taken before Write, so if
		/// FPreWrite holds text it points at that text rather than at \par.
		/// </summary>
		protected internal bool ProcessSaveRun(ushort proc)
		{
			bool Result = true;
			if (proc == 18) //save last par deli to restore later
			{
				FLastParPosition = FOutStream.Position;
				FLastParDelimeter = FLastDelimeter;
				Write(@"\par" + FLastDelimeter);
			}
			return Result;
		}

		/// <summary>
		/// Handles a table group whose keyword was just read. Pop gives the group's '{' offset,
		/// Position moves back there, and the held-back '{' and any \* are cleared, so nothing of
		/// the group reaches the output. The reader for proc then consumes the whole group, closing
		/// brace included, so Process never sees that '}' and the stack stays balanced. With an
		/// empty stack false is returned; for a proc not listed, the stream is left at the '{'.
		/// </summary>
		protected internal bool ProcessReadBlockRun(ushort proc)
		{
			int PosToSeek = Pop();
			bool Result = false;
			if (PosToSeek > -1)
			{
				FStream.Position = PosToSeek;
				FPreWrite = "";

				switch (proc)
				{
					case 2:
						Result = ReadFontTable();
						break;

					case 4:
						Result = ReadColorTable();
						break;

					case 5:
						Result = ReadStyleSheet();
						break;
					case 20:
						Result = ReadListTable();
						break;
					case 21:
						Result = ReadListOverrideTable();
						break;
				}
			}
			else
				Result = false;
			return Result;
		}

		/// <summary>
		/// Drops the innermost open group: rewinds to its '{', clears the held-back text and skips
		/// to just after its '}'. Tokens of that group that came before the keyword were already
		/// written, since only FPreWrite is cleared.
		/// </summary>
		protected internal bool ProcessSkipBlock()
		{
			int PosToSeek = Pop();
			if (PosToSeek > -1)
			{
				FStream.Position = PosToSeek;
				FPreWrite = "";
				return SkipGroup();
			}
			return false;
		}

		/// <summary>
		/// Copies the innermost open group unchanged into FOutStream, starting from its '{'; the
		/// held-back text is cleared first because the copy contains the '{' and any \* again.
		/// </summary>
		protected internal bool ProcessSaveBlock()
		{
			// saves top group to FOutStream
			// reads to string to find block
			int PosToSeek = Pop();
			if (PosToSeek > -1)
			{
				FStream.Position = PosToSeek;
				FPreWrite = "";
				return SaveGroup();
			}
			return false;
		}

		/// <summary>
		/// Looks up the current control word and runs the action kwtable gives for it, passing the
		/// entry's proc number. A word not in the table is skipped. Only the list-table actions
		/// report their result; every other path returns true.
		/// </summary>
		protected internal bool ProcessKeyWord()
		{
			bool Result = true;
			int kwindex = FindKeyWord();
			EKkwActionMethod m;
			ushort p;
			if (kwindex == -1)
			{
				m = EKkwActionMethod.amSkip;
				p = 0;
			}
			else
			{
				m = EkRtfStream.kwtable[kwindex].a;
				p = EkRtfStream.kwtable[kwindex].proc;
			}
			switch (m)
			{
				// A dropped word's space delimiter becomes \r, so a word written before it does
				// not run into the text that follows.
				case EKkwActionMethod.amSkip:
					if (FLastDelimeter == " ") Write("\r");
					break;

				case EKkwActionMethod.amSave:
					Write(FLastRead);
					break;

				case EKkwActionMethod.amSaveChange:
					ProcessSaveChange(p);
					break;

				case EKkwActionMethod.amSaveRun:
					ProcessSaveRun(p);
					break;

				case EKkwActionMethod.amSkipRun:
					ProcessSkipRun(p);
					break;

				case EKkwActionMethod.amSkipBlock:
					ProcessSkipBlock();
					break;

				case EKkwActionMethod.amSaveBlock:
					ProcessSaveBlock();
					break;

				case EKkwActionMethod.amReadBlockRun:
					ProcessReadBlockRun(p);
					break;

				// Outside a table the word is kept unchanged; inside one it is dropped together
				// with its delimiter.
				case EKkwActionMethod.amSkipInTable:
					if (!FOwner.InTable)
						Write(FLastRead);
					else
					{
						//тут ничего! - ПРОПУСТИТЬ!
					}
					break;
				// With eoProcessLists off, the list groups are dropped whole instead of merged.
				case EKkwActionMethod.amProcessListTable:
					if (FOwner.eoProcessLists)
						Result = ProcessReadBlockRun(p);
					else
						Result = ProcessSkipBlock();
					break;
				case EKkwActionMethod.amProcessListOverrideTable:
					if (FOwner.eoProcessLists) //считать эту канитель
						Result = ProcessReadBlockRun(p);
					else
						Result = ProcessSkipBlock();
					break;
			}
			return Result;
		}

		/// <summary>
		/// Output target; Process returns false while it is unset.
		/// </summary>
		public Stream OutStream
		{
			get { return FOutStream; }
			set { SetOutStream(value); }
		}

		public EKStyleStrings StyleTable { get { return FStyleTable; } }

		public EKColorStrings ColorTable { get { return FColorTable; } }

		public EKFontStrings FontTable { get { return FFontTable; } }

		/// <summary>
		/// Takes Source at its current position without rewinding it, and reads its Length once.
		/// The tables start empty and are filled by the block readers.
		/// </summary>
		public EkStream(EkBaseRTFReport Owner, Stream Source)
		{
			FStream = Source;
			FOwner = Owner;
			FOutStream = null;
			FSize = (int)FStream.Length;
			Fkw = EKkwType.kwNone;
			FPreWrite = "";
			FLastRead = "";
			FLastKey = "";
			FLastParam = "";
			FLastDelimeter = "";
			FPositionStack = null;
			FStackSize = 0;
			FStackCur = -1;
			FLastParPosition = -1;
			FLastParDelimeter = "";
			FDefFont = "";
			FNewDefFont = "";
			FFontTable = new EKFontStrings(this);
			FColorTable = new EKColorStrings(this);
			FStyleTable = new EKStyleStrings(this);
			FPictListRepl = new EKReplTable();
			FListIDRepl = new EKReplTable();
			FListTemplateIDRepl = new EKReplTable();
			FLsIDRepl = new EKReplTable();
		}

		/// <summary>
		/// Runs the input through to the output until ReadNext returns kwNone, returning false only
		/// when no output stream is set. Each '{' is held in FPreWrite until the next token, so a
		/// group that a keyword drops or re-reads never has its brace written. All other text goes
		/// through Write, which flushes the held text first.
		/// </summary>
		public bool Process()
		{
			bool Result;
			if (FOutStream == null)
				Result = false;
			else
			{
				Result = true;
				EKkwType t;
				do
				{
					t = ReadNext();
					switch (t)
					{
						case EKkwType.kwOpen:
							Push();
							// A '{' already pending is written before the new one is held, so for
							// {{ the first brace is written when the second arrives.
							if ((FPreWrite == null ? 0 : FPreWrite.Length) > 0)
							{
								byte[] stowrite = FOwner.FWriteEncoding.GetBytes(FPreWrite);
								FOutStream.Write(stowrite, 0, stowrite.Length);
							}
							FPreWrite = "{";
							break;

						// Pop matches the Push for this group; Write also flushes a '{' still
						// pending, so an empty group {} is written unchanged.
						case EKkwType.kwClose:
							Pop();
							Write(FLastRead);
							break;

						// \* is kept with the pending '{', so the destination keyword that follows
						// decides whether both are written or cleared.
						case EKkwType.kwKeyDest:
							FPreWrite += FLastRead;
							break;

						case EKkwType.kwKeyWord:
							ProcessKeyWord();
							break;

						case EKkwType.kwKeyChar:
							Write(FLastRead);
							break;

						case EKkwType.kwHexChar:
							Write(FLastRead);
							break;

						case EKkwType.kwChar:
							Write(FLastRead);
							break;
					}
				} while (t!=EKkwType.kwNone);
			}
			return Result;
		}

		/// <summary>
		/// Tokenizes the whole input into SList, one string per token, as the list readers need.
		/// Keywords keep their delimiter; CR and LF are left out, while other whitespace is kept.
		/// Push and Pop only track the group stack here. Returns false only for a null SList, which
		/// is then left unchanged.
		/// </summary>
		public bool ProcessToStringList(ref List<string> SList)
		{
			bool Result;
			if (SList == null)
			{
				Result = false;
				return Result;
			}
			Result = true;
			EKkwType t;
			do
			{
				t = ReadNext();
				switch (t)
				{
					case EKkwType.kwOpen:
						Push();
						SList.Add(FLastRead);
						break;
					case EKkwType.kwClose:
						Pop();
						SList.Add(FLastRead);
						break;
					case EKkwType.kwKeyDest:
						SList.Add(FLastRead);
						break;
					case EKkwType.kwKeyWord:
						SList.Add(FLastRead);
						break;
					case EKkwType.kwKeyChar:
						SList.Add(FLastRead);
						break;
					case EKkwType.kwHexChar:
						SList.Add(FLastRead);
						break;
					case EKkwType.kwChar:
						if (FLastRead[0] != '\r' && FLastRead[0] != '\n')
							SList.Add(FLastRead);
						break;
				}
			} while (t!=EKkwType.kwNone);
			return Result;

		}

		/// <summary>
		/// Releases the style, font, color and mapping tables once; later calls do nothing. Neither
		/// the input nor the output stream is disposed.
		/// </summary>
		public void Dispose()
		{
			if (Disposed_) return;
			FPositionStack = null;
			FFontTable.Dispose();
			FColorTable.Dispose();
			FStyleTable.Dispose();
			FPictListRepl.Dispose();
			FListIDRepl.Dispose();
			FListTemplateIDRepl.Dispose();
			FLsIDRepl.Dispose();
			Disposed_ = true;
		}
	}
}
