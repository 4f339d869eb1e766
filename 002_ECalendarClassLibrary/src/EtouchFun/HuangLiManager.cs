/*
 * Turns a day's and a month's sexagenary counts into almanac text. Each method reduces the count
 * modulo the length of a fixed table (60, 28, 12 or 10) and joins entries into a display string.
 * The methods are stateless and independent, so callers may use any subset in any order. getChong
 * also reads the stem, branch and animal tables of CnNongLiManager. Counts must be non-negative:
 * C#'s % keeps the sign, so a negative count would produce a negative array index.
 */
using System;

namespace EtouchFun
{
    /// <summary>
    /// 黄历：由干支数（见CnNongLiManager，日干支数为递增的天数）得出五行、星宿、冲煞、胎神、彭祖百忌、诸神方位
    /// </summary>
    public class HuangLiManager
    {
        /// <summary>
        /// 六十甲子纳音，每两个干支一个
        /// </summary>
        private static readonly string[] naYin = new string[] { "海中金", "炉中火", "大林木", "路旁土", "剑锋金", "山头火", "涧下水", "城头土", "白蜡金", "杨柳木",
            "泉中水", "屋上土", "霹雳火", "松柏木", "长流水", "沙中金", "山下火", "平地木", "壁上土", "金箔金",
            "覆灯火", "天河水", "大驿土", "钗钏金", "桑柘木", "大溪水", "沙中土", "天上火", "石榴木", "大海水" };

        /// <summary>
        /// 建除十二值星，日支与月支相同为建
        /// </summary>
        private static readonly string[] jianChu = new string[] { "建", "除", "满", "平", "定", "执", "破", "危", "成", "收", "开", "闭" };

        /// <summary>
        /// 二十八宿，日干支数加22除以28的余数
        /// </summary>
        private static readonly string[] xingXiu = new string[] { "角木蛟", "亢金龙", "氐土貉", "房日兔", "心月狐", "尾火虎", "箕水豹", "斗木獬", "牛金牛", "女土蝠",
            "虚日鼠", "危月燕", "室火猪", "壁水獝", "奎木狼", "娄金狗", "胃土彘", "昴日鸡", "毕月乌", "觜火猴",
            "参水猿", "井木犴", "鬼金羊", "柳土獐", "星日马", "张月鹿", "翼火蛇", "轸水蚓" };

        /// <summary>
        /// 日支对应的煞方
        /// </summary>
        private static readonly string[] sha = new string[] { "南", "东", "北", "西" };

        /// <summary>
        /// 每日胎神占方，依六十甲子
        /// </summary>
        private static readonly string[] taiShen = new string[] { "占门碓 外东南", "碓磨厕 外东南", "厨灶炉 外正南", "仓库门 外正南", "房床栖 外正南", "占门床 外正南", "占碓磨 外正南", "厨灶厕 外西南", "仓库炉 外西南", "房床门 外西南",
            "占门栖 外西南", "碓磨床 外西南", "厨灶碓 外西南", "仓库厕 外正西", "房床炉 外正西", "占大门 外正西", "碓磨栖 外正西", "厨灶床 外正西", "仓库碓 外西北", "房床厕 外西北",
            "占门炉 外西北", "碓磨门 外西北", "厨灶栖 外西北", "仓库床 外西北", "房床碓 外正北", "占门厕 外正北", "碓磨炉 外正北", "厨灶门 外正北", "仓库栖 外正北", "占房床 房内北",
            "占门碓 房内北", "碓磨厕 房内北", "厨灶炉 房内北", "仓库门 房内北", "房床栖 房内中", "占门床 房内中", "占碓磨 房内南", "厨灶厕 房内南", "仓库炉 房内南", "房床门 房内西",
            "占门栖 房内东", "碓磨床 房内东", "厨灶碓 房内东", "仓库厕 房内东", "房床炉 房内中", "占大门 外东北", "碓磨栖 外东北", "厨灶床 外东北", "仓库碓 外东北", "房床厕 外东北",
            "占门炉 外东北", "碓磨门 外正东", "厨灶栖 外正东", "仓库床 外正东", "房床碓 外正东", "占门厕 外正东", "碓磨炉 外东南", "厨灶门 外东南", "仓库栖 外东南", "占房床 外东南" };

        /// <summary>
        /// These ten entries are indexed by dayGz % 10, the stem cycle. pengZuZhi below has twelve
        /// entries indexed by dayGz % 12.
        /// </summary>
        private static readonly string[] pengZuGan = new string[] { "甲不开仓财物耗散", "乙不栽植千株不长", "丙不修灶必见灾殃", "丁不剃头头必生疮", "戊不受田田主不祥",
            "己不破券二比并亡", "庚不经络织机虚张", "辛不合酱主人不尝", "壬不泱水更难提防", "癸不词讼理弱敌强" };

        private static readonly string[] pengZuZhi = new string[] { "子不问卜自惹祸殃", "丑不冠带主不还乡", "寅不祭祀神鬼不尝", "卯不穿井水泉不香", "辰不哭泣必主重丧", "巳不远行财物伏藏",
            "午不苫盖屋主更张", "未不服药毒气入肠", "申不安床鬼祟入房", "酉不会客醉坐颠狂", "戌不吃犬作怪上床", "亥不嫁娶不利新郎" };

        /// <summary>
        /// 喜神、福神、财神、阳贵神、阴贵神的方位，依日干
        /// </summary>
        private static readonly string[] xiShen = new string[] { "东北", "西北", "西南", "正南", "东南", "东北", "西北", "西南", "正南", "东南" };
        private static readonly string[] fuShen = new string[] { "正北", "西南", "西北", "东南", "东北", "正北", "西南", "西北", "东南", "东北" };
        private static readonly string[] caiShen = new string[] { "东北", "东北", "西南", "西南", "正北", "正北", "正东", "正东", "正南", "正南" };
        private static readonly string[] yangGui = new string[] { "西南", "西南", "正西", "西北", "东北", "正北", "正南", "东北", "正东", "东南" };
        private static readonly string[] yinGui = new string[] { "东北", "正北", "西北", "正西", "西南", "西南", "东北", "正南", "东南", "正东" };

        /// <summary>
        /// 五行：日的纳音和建除值星，如"海中金 建执位"
        /// </summary>
        public static string getWuxing(int monthGz, int dayGz)
        {
            // naYin pairs consecutive cycle positions, so dayGz % 60 / 2 sends positions 0 and 1
            // to entry 0 and positions 58 and 59 to entry 29. The jianChu index is day branch
            // minus month branch, shifted by 12 to stay non-negative. For example, dayGz 14 and
            // monthGz 2 share branch 2, giving index 0, "建".
            return naYin[dayGz % 60 / 2] + " " + jianChu[(dayGz % 12 - monthGz % 12 + 12) % 12] + "执位";
        }

        /// <summary>
        /// 星宿，如"角木蛟"
        /// </summary>
        public static string getXingXiu(int dayGz)
        {
            // The 28-entry cycle does not divide 60, so it is taken from the running count itself
            // rather than from dayGz % 60. For example, dayGz 6 gives (6+22)%28 = 0.
            return xingXiu[(dayGz + 22) % 28];
        }

        /// <summary>
        /// 冲煞，如甲子日"冲马(戊午)煞南"
        /// </summary>
        public static string getChong(int dayGz)
        {
            // The clashing branch is six places on, the opposite one, and its stem is found by
            // adding 4 modulo 10. For dayGz 0 this gives branch 6, stem 4 and sha[0], as in the
            // summary's example. Because 12 is a multiple of 4, dayGz % 4 depends only on the
            // day's branch.
            int zhi = (dayGz + 6) % 12;
            return "冲" + CnNongLiManager.Animals[zhi] + "(" + CnNongLiManager.Gan[(dayGz + 4) % 10] + CnNongLiManager.Zhi[zhi] + ")煞" + sha[dayGz % 4];
        }

        /// <summary>
        /// 每日胎神占方
        /// </summary>
        public static string getMeiritaishen(int dayGz)
        {
            // This is a direct lookup: the sixty entries follow the sixty-day cycle starting from
            // index 0.
            return taiShen[dayGz % 60];
        }

        /// <summary>
        /// 彭祖百忌：日干一句、日支一句
        /// </summary>
        public static string getPengzubaiji(int dayGz)
        {
            return pengZuGan[dayGz % 10] + " " + pengZuZhi[dayGz % 12];
        }

        /// <summary>
        /// 诸神方位，如"喜神东北 福神正北 财神东北 阳贵神西南 阴贵神东北"
        /// </summary>
        public static string getZhuShenFangWei(int dayGz)
        {
            // All five direction tables are indexed by the same stem number, so the five
            // directions always come from one column.
            int gan = dayGz % 10;
            return "喜神" + xiShen[gan] + " 福神" + fuShen[gan] + " 财神" + caiShen[gan] + " 阳贵神" + yangGui[gan] + " 阴贵神" + yinGui[gan];
        }
    }
}
