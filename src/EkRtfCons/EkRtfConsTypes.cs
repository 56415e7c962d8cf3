namespace EkRtfCons
{
    #region EkDataTypes
    /// <summary>
    /// To Determine the Data Type of Variable
    /// </summary>
    public enum EkDataType : byte
    {
        /// <summary>
        /// New report variables start with this type; operators throw "Operand type unknown" on it.
        /// </summary>
        ekdtUnknown,
        ekdtString,
        /// <summary>
        /// Integer and floating columns both map here; integer columns are stored as long.
        /// </summary>
        ekdtNumber,
        ekdtBoolean,
        ekdtDateTime,
    }   // type EkDataType
    #endregion

    #region EkColorType
    /// <summary>
    /// Packed RGB colour value (0x00BBGGRR)
    /// </summary>
    public enum EkColorType : int
    {
    }   // type EkColorType
    #endregion

    #region EkFloatFormat
    // Possible values for FloatFormat Property of TEkUDFunction
    /// <summary>
    /// Represent the Float Format for variables
    /// </summary>
    public enum EkFloatFormat : byte
    {
        ffGeneral,
        ffExponent,
        ffFixed,
        ffNumber,
        ffCurrency
    }   // enumerated type EkFloatFormat
    #endregion

    /// <summary>
    /// To store the Variable Names
    /// starts from v0 etc.
    /// </summary>
    public struct ValuePair
    {
        public int Value;
        public string Name;
    }

    #region Constants for Windows Language Idetifiers

    /// <summary>
    /// Represent the Language IDs for different 
    /// supported languages of
    /// Office 2000.
    /// </summary>
    public static class EkLangID
    {
        #region Constants

        /// <summary>
        /// The values are Windows locale identifiers: the low 10 bits give the primary language,
        /// the bits above the sublanguage.
        /// </summary>
        public const ushort wdAfrikaans = 1078;
        public const ushort wdAlbanian = 1052;
        public const ushort wdArabic = 1025;
        public const ushort wdArabicAlgeria = 5121;
        /// <summary>
        /// 15361 = 15 * 1024 + 1: sublanguage 15 of primary language 1, which wdArabic (1025) has
        /// as sublanguage 1.
        /// </summary>
        public const ushort wdArabicBahrain = 15361;
        public const ushort wdArabicEgypt = 3073;
        public const ushort wdArabicIraq = 2049;
        public const ushort wdArabicJordan = 11265;
        public const ushort wdArabicKuwait = 13313;
        public const ushort wdArabicLebanon = 12289;
        public const ushort wdArabicLibya = 4097;
        public const ushort wdArabicMorocco = 6145;
        public const ushort wdArabicOman = 8193;
        public const ushort wdArabicQatar = 16385;
        public const ushort wdArabicSyria = 10241;
        public const ushort wdArabicTunisia = 7169;
        public const ushort wdArabicUAE = 14337;
        public const ushort wdArabicYemen = 9217;
        public const ushort wdArmenian = 1067;
        public const ushort wdAssamese = 1101;
        public const ushort wdAzeriCyrillic = 2092;
        public const ushort wdAzeriLatin = 1068;
        public const ushort wdBasque = 1069;
        public const ushort wdBelgianDutch = 2067;
        public const ushort wdBelgianFrench = 2060;
        public const ushort wdBengali = 1093;
        public const ushort wdBrazilianPortuguese = 1046;
        public const ushort wdBulgarian = 1026;
        public const ushort wdBurmese = 1109;
        public const ushort wdByelorussian = 1059;
        public const ushort wdCatalan = 1027;
        public const ushort wdChineseHongKong = 3076;
        public const ushort wdChineseMacao = 5124;
        public const ushort wdChineseSingapore = 4100;
        public const ushort wdCroatian = 1050;
        public const ushort wdCzech = 1029;
        public const ushort wdDanish = 1030;
        public const ushort wdDutch = 1043;
        public const ushort wdEnglishAUS = 3081;
        public const ushort wdEnglishBelize = 10249;
        public const ushort wdEnglishCanadian = 4105;
        public const ushort wdEnglishCaribbean = 9225;
        public const ushort wdEnglishIreland = 6153;
        public const ushort wdEnglishJamaica = 8201;
        public const ushort wdEnglishNewZealand = 5129;
        public const ushort wdEnglishPhilippines = 13321;
        public const ushort wdEnglishSouthAfrica = 7177;
        public const ushort wdEnglishTrinidad = 11273;
        /// <summary>
        /// 2057 is 0x0809: primary language 0x09 with sublanguage 2.
        /// </summary>
        public const ushort wdEnglishUK = 2057;
        /// <summary>
        /// 1033 is 0x0409: the same primary language 0x09 with sublanguage 1.
        /// </summary>
        public const ushort wdEnglishUS = 1033;
        public const ushort wdEnglishZimbabwe = 12297;
        public const ushort wdEstonian = 1061;
        public const ushort wdFaeroese = 1080;
        public const ushort wdFarsi = 1065;
        public const ushort wdFinnish = 1035;
        public const ushort wdFrench = 1036;
        public const ushort wdFrenchCameroon = 11276;
        public const ushort wdFrenchCanadian = 3084;
        public const ushort wdFrenchCotedIvoire = 12300;
        public const ushort wdFrenchLuxembourg = 5132;
        public const ushort wdFrenchMali = 13324;
        public const ushort wdFrenchMonaco = 6156;
        public const ushort wdFrenchReunion = 8204;
        public const ushort wdFrenchSenegal = 10252;
        public const ushort wdFrenchWestIndies = 7180;
        public const ushort wdFrenchZaire = 9228;
        public const ushort wdFrisianNetherlands = 1122;
        public const ushort wdGaelicIreland = 2108;
        public const ushort wdGaelicScotland = 1084;
        public const ushort wdGalician = 1110;
        public const ushort wdGeorgian = 1079;
        public const ushort wdGerman = 1031;
        public const ushort wdGermanAustria = 3079;
        public const ushort wdGermanLiechtenstein = 5127;
        public const ushort wdGermanLuxembourg = 4103;
        public const ushort wdGreek = 1032;
        public const ushort wdGujarati = 1095;
        public const ushort wdHebrew = 1037;
        public const ushort wdHindi = 1081;
        public const ushort wdHungarian = 1038;
        public const ushort wdIcelandic = 1039;
        public const ushort wdIndonesian = 1057;
        public const ushort wdItalian = 1040;
        public const ushort wdJapanese = 1041;
        public const ushort wdKannada = 1099;
        public const ushort wdKashmiri = 1120;
        public const ushort wdKazakh = 1087;
        public const ushort wdKhmer = 1107;
        public const ushort wdKirghiz = 1088;
        public const ushort wdKonkani = 1111;
        public const ushort wdKorean = 1042;
        /// <summary>
        /// 0 stands for no language at all.
        /// </summary>
        public const ushort wdLanguageNone = 0;
        public const ushort wdLao = 1108;
        public const ushort wdLatvian = 1062;
        public const ushort wdLithuanian = 1063;
        public const ushort wdMacedonian = 1071;
        public const ushort wdMalayalam = 1100;
        public const ushort wdMalayBruneiDarussalam = 2110;
        public const ushort wdMalaysian = 1086;
        public const ushort wdMaltese = 1082;
        public const ushort wdManipuri = 1112;
        public const ushort wdMarathi = 1102;
        public const ushort wdMexicanSpanish = 2058;
        public const ushort wdMongolian = 1104;
        public const ushort wdNepali = 1121;
        /// <summary>
        /// 1024 (0x0400) has primary language 0 with sublanguage 1.
        /// </summary>
        public const ushort wdNoProofing = 1024;
        public const ushort wdNorwegianBokmol = 1044;
        public const ushort wdNorwegianNynorsk = 2068;
        public const ushort wdOriya = 1096;
        public const ushort wdPolish = 1045;
        public const ushort wdPortuguese = 2070;
        public const ushort wdPunjabi = 1094;
        public const ushort wdRhaetoRomanic = 1047;
        public const ushort wdRomanian = 1048;
        public const ushort wdRomanianMoldova = 2072;
        public const ushort wdRussian = 1049;
        public const ushort wdRussianMoldova = 2073;
        public const ushort wdSamiLappish = 1083;
        public const ushort wdSanskrit = 1103;
        public const ushort wdSerbianCyrillic = 3098;
        public const ushort wdSerbianLatin = 2074;
        /// <summary>
        /// wdSesotho and wdSutu share 1072, so a lookup by value cannot tell the two apart.
        /// </summary>
        public const ushort wdSesotho = 1072;
        public const ushort wdSimplifiedChinese = 2052;
        public const ushort wdSindhi = 1113;
        public const ushort wdSlovak = 1051;
        public const ushort wdSlovenian = 1060;
        public const ushort wdSorbian = 1070;
        /// <summary>
        /// 1034 is 0x040A: primary language 0x0A, sublanguage 1; the other Spanish values vary only
        /// the sublanguage.
        /// </summary>
        public const ushort wdSpanish = 1034;
        public const ushort wdSpanishArgentina = 11274;
        public const ushort wdSpanishBolivia = 16394;
        public const ushort wdSpanishChile = 13322;
        public const ushort wdSpanishColombia = 9226;
        public const ushort wdSpanishCostaRica = 5130;
        public const ushort wdSpanishDominicanRepublic = 7178;
        public const ushort wdSpanishEcuador = 12298;
        public const ushort wdSpanishElSalvador = 17418;
        public const ushort wdSpanishGuatemala = 4106;
        public const ushort wdSpanishHonduras = 18442;
        /// <summary>
        /// 3082 is 0x0C0A: the same primary language 0x0A with sublanguage 3.
        /// </summary>
        public const ushort wdSpanishModernSort = 3082;
        public const ushort wdSpanishNicaragua = 19466;
        public const ushort wdSpanishPanama = 6154;
        public const ushort wdSpanishParaguay = 15370;
        public const ushort wdSpanishPeru = 10250;
        /// <summary>
        /// 20490 = 20 * 1024 + 10: sublanguage 20 of primary language 0x0A.
        /// </summary>
        public const ushort wdSpanishPuertoRico = 20490;
        public const ushort wdSpanishUruguay = 14346;
        public const ushort wdSpanishVenezuela = 8202;
        /// <summary>
        /// Same value as wdSesotho.
        /// </summary>
        public const ushort wdSutu = 1072;
        public const ushort wdSwahili = 1089;
        public const ushort wdSwedish = 1053;
        public const ushort wdSwedishFinland = 2077;
        public const ushort wdSwissFrench = 4108;
        public const ushort wdSwissGerman = 2055;
        public const ushort wdSwissItalian = 2064;
        public const ushort wdTajik = 1064;
        public const ushort wdTamil = 1097;
        public const ushort wdTatar = 1092;
        public const ushort wdTelugu = 1098;
        public const ushort wdThai = 1054;
        public const ushort wdTibetan = 1105;
        public const ushort wdTraditionalChinese = 1028;
        public const ushort wdTsonga = 1073;
        public const ushort wdTswana = 1074;
        public const ushort wdTurkish = 1055;
        public const ushort wdTurkmen = 1090;
        public const ushort wdUkrainian = 1058;
        public const ushort wdUrdu = 1056;
        public const ushort wdUzbekCyrillic = 2115;
        public const ushort wdUzbekLatin = 1091;
        public const ushort wdVenda = 1075;
        public const ushort wdVietnamese = 1066;
        public const ushort wdWelsh = 1106;
        public const ushort wdXhosa = 1076;
        public const ushort wdZulu = 1077;
        #endregion
    }
    #endregion
}

namespace EkRtfStream
{
    /// <summary>
    /// перечислимый тип, определяющий тип управляющего слова
    /// </summary>
    public enum EKkwType : byte
    {
        /// <summary>
        /// kwNone is 0, the value a new field of this type starts with.
        /// </summary>
        kwNone,
        kwOpen,
        kwClose,
        kwKeyDest,
        kwKeyWord,
        kwKeyChar,
        kwHexChar,
        kwChar,
    }   // type EKkwType
    /// <summary>
    /// определяет избранный в группе поток вывода RTF-дескриптора
    /// </summary>
    public enum EKkwActionMethod : byte
    {
        /// <summary>
        /// не сохранять, не модифицировать, не записывать RTF-поток
        /// </summary>
        amSkip,
        /// <summary>
        /// при закрывании записать новое слово в текст RTF
        /// </summary>
        amSave,
        /// <summary>
        /// изменить старое слово на новое в тексте
        /// </summary>
        amSaveChange,
        /// <summary>
        /// измениь старое слово на новое и сохранить остальную 
        /// часть дескриптора в tfText
        /// </summary>
        amSaveRun,
        /// <summary>
        /// пропустить все слова до конца этой группы
        /// и сохранить оставшийся текст в tfText
        /// </summary>
        amSkipRun,
        /// <summary>
        /// пропустить весь текст до конца группы и все группы внутри этой.
        /// Текст в tfText не поступает
        /// </summary>
        amSkipBlock,
        /// <summary>
        /// сохранить весь текст данной группы и всех групп внутри данной группы.
        /// Не сохранять наружные группы.
        /// </summary>
        amSaveBlock,
        /// <summary>
        /// изменить старое слово на новое и сохранить остаток текста RTF в tfText 
        /// в данной группе и группах внутри её.
        /// </summary>
        amReadBlockRun,
        /// <summary>
        /// сохранить остаток текста внутри данной группы в tfText, 
        /// пропустить остаток RTF-объявления.
        /// </summary>
        amSkipInTable,
        /// <summary>
        /// пропустить ключевое слово \пнлистХХХХ, составить таблицу 
        /// номеров списков, пропустить все используемые инструкции RTF
        /// </summary>
        amProcessListTable,
        /// <summary>
        /// пропустить ключевое слово \lsХХХХ, составить таблицу номеров
        /// возобновод номеров списков, пропустить все используемые инструкции RTF
        /// </summary>
        amProcessListOverrideTable,
    }
}
