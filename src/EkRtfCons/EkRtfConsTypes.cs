namespace EkRtfCons
{
    #region EkDataTypes
    /// <summary>
    /// To Determine the Data Type of Variable
    /// </summary>
    public enum EkDataType : byte
    {
        ekdtUnknown,
        ekdtString,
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

        public const ushort wdAfrikaans = (ushort)1078;
        public const ushort wdAlbanian = (ushort)1052;
        public const ushort wdArabic = (ushort)1025;
        public const ushort wdArabicAlgeria = (ushort)5121;
        public const ushort wdArabicBahrain = (ushort)15361;
        public const ushort wdArabicEgypt = (ushort)3073;
        public const ushort wdArabicIraq = (ushort)2049;
        public const ushort wdArabicJordan = (ushort)11265;
        public const ushort wdArabicKuwait = (ushort)13313;
        public const ushort wdArabicLebanon = (ushort)12289;
        public const ushort wdArabicLibya = (ushort)4097;
        public const ushort wdArabicMorocco = (ushort)6145;
        public const ushort wdArabicOman = (ushort)8193;
        public const ushort wdArabicQatar = (ushort)16385;
        public const ushort wdArabicSyria = (ushort)10241;
        public const ushort wdArabicTunisia = (ushort)7169;
        public const ushort wdArabicUAE = (ushort)14337;
        public const ushort wdArabicYemen = (ushort)9217;
        public const ushort wdArmenian = (ushort)1067;
        public const ushort wdAssamese = (ushort)1101;
        public const ushort wdAzeriCyrillic = (ushort)2092;
        public const ushort wdAzeriLatin = (ushort)1068;
        public const ushort wdBasque = (ushort)1069;
        public const ushort wdBelgianDutch = (ushort)2067;
        public const ushort wdBelgianFrench = (ushort)2060;
        public const ushort wdBengali = (ushort)1093;
        public const ushort wdBrazilianPortuguese = (ushort)1046;
        public const ushort wdBulgarian = (ushort)1026;
        public const ushort wdBurmese = (ushort)1109;
        public const ushort wdByelorussian = (ushort)1059;
        public const ushort wdCatalan = (ushort)1027;
        public const ushort wdChineseHongKong = (ushort)3076;
        public const ushort wdChineseMacao = (ushort)5124;
        public const ushort wdChineseSingapore = (ushort)4100;
        public const ushort wdCroatian = (ushort)1050;
        public const ushort wdCzech = (ushort)1029;
        public const ushort wdDanish = (ushort)1030;
        public const ushort wdDutch = (ushort)1043;
        public const ushort wdEnglishAUS = (ushort)3081;
        public const ushort wdEnglishBelize = (ushort)10249;
        public const ushort wdEnglishCanadian = (ushort)4105;
        public const ushort wdEnglishCaribbean = (ushort)9225;
        public const ushort wdEnglishIreland = (ushort)6153;
        public const ushort wdEnglishJamaica = (ushort)8201;
        public const ushort wdEnglishNewZealand = (ushort)5129;
        public const ushort wdEnglishPhilippines = (ushort)13321;
        public const ushort wdEnglishSouthAfrica = (ushort)7177;
        public const ushort wdEnglishTrinidad = (ushort)11273;
        public const ushort wdEnglishUK = (ushort)2057;
        public const ushort wdEnglishUS = (ushort)1033;
        public const ushort wdEnglishZimbabwe = (ushort)12297;
        public const ushort wdEstonian = (ushort)1061;
        public const ushort wdFaeroese = (ushort)1080;
        public const ushort wdFarsi = (ushort)1065;
        public const ushort wdFinnish = (ushort)1035;
        public const ushort wdFrench = (ushort)1036;
        public const ushort wdFrenchCameroon = (ushort)11276;
        public const ushort wdFrenchCanadian = (ushort)3084;
        public const ushort wdFrenchCotedIvoire = (ushort)12300;
        public const ushort wdFrenchLuxembourg = (ushort)5132;
        public const ushort wdFrenchMali = (ushort)13324;
        public const ushort wdFrenchMonaco = (ushort)6156;
        public const ushort wdFrenchReunion = (ushort)8204;
        public const ushort wdFrenchSenegal = (ushort)10252;
        public const ushort wdFrenchWestIndies = (ushort)7180;
        public const ushort wdFrenchZaire = (ushort)9228;
        public const ushort wdFrisianNetherlands = (ushort)1122;
        public const ushort wdGaelicIreland = (ushort)2108;
        public const ushort wdGaelicScotland = (ushort)1084;
        public const ushort wdGalician = (ushort)1110;
        public const ushort wdGeorgian = (ushort)1079;
        public const ushort wdGerman = (ushort)1031;
        public const ushort wdGermanAustria = (ushort)3079;
        public const ushort wdGermanLiechtenstein = (ushort)5127;
        public const ushort wdGermanLuxembourg = (ushort)4103;
        public const ushort wdGreek = (ushort)1032;
        public const ushort wdGujarati = (ushort)1095;
        public const ushort wdHebrew = (ushort)1037;
        public const ushort wdHindi = (ushort)1081;
        public const ushort wdHungarian = (ushort)1038;
        public const ushort wdIcelandic = (ushort)1039;
        public const ushort wdIndonesian = (ushort)1057;
        public const ushort wdItalian = (ushort)1040;
        public const ushort wdJapanese = (ushort)1041;
        public const ushort wdKannada = (ushort)1099;
        public const ushort wdKashmiri = (ushort)1120;
        public const ushort wdKazakh = (ushort)1087;
        public const ushort wdKhmer = (ushort)1107;
        public const ushort wdKirghiz = (ushort)1088;
        public const ushort wdKonkani = (ushort)1111;
        public const ushort wdKorean = (ushort)1042;
        public const ushort wdLanguageNone = (ushort)0;
        public const ushort wdLao = (ushort)1108;
        public const ushort wdLatvian = (ushort)1062;
        public const ushort wdLithuanian = (ushort)1063;
        public const ushort wdMacedonian = (ushort)1071;
        public const ushort wdMalayalam = (ushort)1100;
        public const ushort wdMalayBruneiDarussalam = (ushort)2110;
        public const ushort wdMalaysian = (ushort)1086;
        public const ushort wdMaltese = (ushort)1082;
        public const ushort wdManipuri = (ushort)1112;
        public const ushort wdMarathi = (ushort)1102;
        public const ushort wdMexicanSpanish = (ushort)2058;
        public const ushort wdMongolian = (ushort)1104;
        public const ushort wdNepali = (ushort)1121;
        public const ushort wdNoProofing = (ushort)1024;
        public const ushort wdNorwegianBokmol = (ushort)1044;
        public const ushort wdNorwegianNynorsk = (ushort)2068;
        public const ushort wdOriya = (ushort)1096;
        public const ushort wdPolish = (ushort)1045;
        public const ushort wdPortuguese = (ushort)2070;
        public const ushort wdPunjabi = (ushort)1094;
        public const ushort wdRhaetoRomanic = (ushort)1047;
        public const ushort wdRomanian = (ushort)1048;
        public const ushort wdRomanianMoldova = (ushort)2072;
        public const ushort wdRussian = (ushort)1049;
        public const ushort wdRussianMoldova = (ushort)2073;
        public const ushort wdSamiLappish = (ushort)1083;
        public const ushort wdSanskrit = (ushort)1103;
        public const ushort wdSerbianCyrillic = (ushort)3098;
        public const ushort wdSerbianLatin = (ushort)2074;
        public const ushort wdSesotho = (ushort)1072;
        public const ushort wdSimplifiedChinese = (ushort)2052;
        public const ushort wdSindhi = (ushort)1113;
        public const ushort wdSlovak = (ushort)1051;
        public const ushort wdSlovenian = (ushort)1060;
        public const ushort wdSorbian = (ushort)1070;
        public const ushort wdSpanish = (ushort)1034;
        public const ushort wdSpanishArgentina = (ushort)11274;
        public const ushort wdSpanishBolivia = (ushort)16394;
        public const ushort wdSpanishChile = (ushort)13322;
        public const ushort wdSpanishColombia = (ushort)9226;
        public const ushort wdSpanishCostaRica = (ushort)5130;
        public const ushort wdSpanishDominicanRepublic = (ushort)7178;
        public const ushort wdSpanishEcuador = (ushort)12298;
        public const ushort wdSpanishElSalvador = (ushort)17418;
        public const ushort wdSpanishGuatemala = (ushort)4106;
        public const ushort wdSpanishHonduras = (ushort)18442;
        public const ushort wdSpanishModernSort = (ushort)3082;
        public const ushort wdSpanishNicaragua = (ushort)19466;
        public const ushort wdSpanishPanama = (ushort)6154;
        public const ushort wdSpanishParaguay = (ushort)15370;
        public const ushort wdSpanishPeru = (ushort)10250;
        public const ushort wdSpanishPuertoRico = (ushort)20490;
        public const ushort wdSpanishUruguay = (ushort)14346;
        public const ushort wdSpanishVenezuela = (ushort)8202;
        public const ushort wdSutu = (ushort)1072;
        public const ushort wdSwahili = (ushort)1089;
        public const ushort wdSwedish = (ushort)1053;
        public const ushort wdSwedishFinland = (ushort)2077;
        public const ushort wdSwissFrench = (ushort)4108;
        public const ushort wdSwissGerman = (ushort)2055;
        public const ushort wdSwissItalian = (ushort)2064;
        public const ushort wdTajik = (ushort)1064;
        public const ushort wdTamil = (ushort)1097;
        public const ushort wdTatar = (ushort)1092;
        public const ushort wdTelugu = (ushort)1098;
        public const ushort wdThai = (ushort)1054;
        public const ushort wdTibetan = (ushort)1105;
        public const ushort wdTraditionalChinese = (ushort)1028;
        public const ushort wdTsonga = (ushort)1073;
        public const ushort wdTswana = (ushort)1074;
        public const ushort wdTurkish = (ushort)1055;
        public const ushort wdTurkmen = (ushort)1090;
        public const ushort wdUkrainian = (ushort)1058;
        public const ushort wdUrdu = (ushort)1056;
        public const ushort wdUzbekCyrillic = (ushort)2115;
        public const ushort wdUzbekLatin = (ushort)1091;
        public const ushort wdVenda = (ushort)1075;
        public const ushort wdVietnamese = (ushort)1066;
        public const ushort wdWelsh = (ushort)1106;
        public const ushort wdXhosa = (ushort)1076;
        public const ushort wdZulu = (ushort)1077;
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
