namespace EkRtfStream { public static class EkRtfStream {} } // placeholder
