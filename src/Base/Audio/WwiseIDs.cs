/*
 * Holds fixed AudioUniqueID values, each built once from an unsigned literal and reached by a
 * dotted path such as WwiseIDs.SWITCHES.CHARACTER.SWITCH.SCARAB. Nested static classes sort them
 * into events, states, switches, game parameters, triggers, banks, busses and audio devices. Under
 * STATES and SWITCHES, each subgroup pairs a GROUP field with the values declared in its inner
 * STATE or SWITCH class. No method here reads or changes a field; each nested class fills its own
 * fields in its type initializer. Every field has the same type, so the compiler won't catch an id
 * from one category passed where another is wanted, and several numbers repeat across categories.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

namespace Base.Audio
{
	/// <summary>
	/// The outer class holds no fields of its own and, being static, can't be instantiated; it only
	/// groups the nested classes, so every lookup goes through a full path such as
	/// WwiseIDs.EVENTS.RELOAD. Each nested class is a separate type with its own type initializer.
	/// Reading WwiseIDs.EVENTS.RELOAD therefore builds the EVENTS fields no later than that first
	/// read, while BANKS or SWITCHES stay unbuilt until one of their own fields is touched.
	/// </summary>
	public static class WwiseIDs
	{
		#region Events

		/// <summary>
		/// A flat list with no GROUP field: each entry stands alone and is used by itself, unlike
		/// the paired ids under STATES and SWITCHES. Entries run in alphabetical order by name,
		/// which keeps a new entry easy to place and an existing one easy to find. Each holds its
		/// own number. Nothing in the class ties related entries such as a start and its stop
		/// together.
		/// </summary>
		public static class EVENTS
		{
			/// <summary>
			/// Fields in this class are static but not readonly, so a field holds its declared
			/// number only until something assigns it. Every reader shares the one field, so an
			/// assignment anywhere changes what all later readers see. The constructor call runs
			/// once per field, in declaration order, when the EVENTS type initializer runs.
			/// </summary>
			public static AudioUniqueID ABILITYCLICK = new AudioUniqueID(3990689431u);
			public static AudioUniqueID ABILITYENTER = new AudioUniqueID(2222938637u);
			public static AudioUniqueID ACTION = new AudioUniqueID(209137191u);
			public static AudioUniqueID AIMZOOM = new AudioUniqueID(3828786469u);
			public static AudioUniqueID AIMZOOMEND = new AudioUniqueID(2063353380u);
			public static AudioUniqueID ALIENACTIVITY = new AudioUniqueID(4231894057u);
			public static AudioUniqueID ALNAMBIENCESTART = new AudioUniqueID(76599544u);
			public static AudioUniqueID ARMACLOSEDOOR = new AudioUniqueID(3863100302u);
			public static AudioUniqueID ARMAMOVESTART = new AudioUniqueID(372949087u);
			public static AudioUniqueID ARMAMOVESTOP = new AudioUniqueID(265405221u);
			public static AudioUniqueID ARMAOPENDOOR = new AudioUniqueID(2483969498u);
			public static AudioUniqueID ARMARAMPREPARE = new AudioUniqueID(3617207331u);
			public static AudioUniqueID ARMARAMSTART = new AudioUniqueID(3023966542u);
			public static AudioUniqueID ARMASHOOTEND = new AudioUniqueID(798047994u);
			public static AudioUniqueID ARMASHOOTSTART = new AudioUniqueID(2133598697u);
			public static AudioUniqueID ARMASKIDTURN = new AudioUniqueID(353472262u);
			public static AudioUniqueID ARMATURNINPLACE = new AudioUniqueID(3242720695u);
			public static AudioUniqueID ARMATURRETSHOWHIDE = new AudioUniqueID(1505091255u);
			public static AudioUniqueID BASH = new AudioUniqueID(1291433371u);
			public static AudioUniqueID BIGJUMP = new AudioUniqueID(2443363537u);
			public static AudioUniqueID BLOODPARTICLE = new AudioUniqueID(2889456081u);
			public static AudioUniqueID BODYFALL = new AudioUniqueID(2587856914u);
			public static AudioUniqueID BODYSLAMIMPACT = new AudioUniqueID(3386980464u);
			public static AudioUniqueID CAMERASWIPE = new AudioUniqueID(1932448174u);
			public static AudioUniqueID CENTRALHOLEAMBIENCE = new AudioUniqueID(425324766u);
			public static AudioUniqueID CHIRONBURROW = new AudioUniqueID(3565042495u);
			public static AudioUniqueID CHIRONSTOMP = new AudioUniqueID(3086151441u);
			public static AudioUniqueID CLOTH = new AudioUniqueID(1367384683u);
			public static AudioUniqueID COCK = new AudioUniqueID(3502607597u);
			public static AudioUniqueID CONFIRMCLICK = new AudioUniqueID(3169144161u);
			public static AudioUniqueID CONFIRMENTER = new AudioUniqueID(2201371379u);
			public static AudioUniqueID CONFIRMEXIT = new AudioUniqueID(541963827u);
			public static AudioUniqueID CRABMANSHIELDFALL = new AudioUniqueID(256463733u);
			public static AudioUniqueID CRATEEXPLODE = new AudioUniqueID(472748681u);
			public static AudioUniqueID CRATEOPEN = new AudioUniqueID(3198493058u);
			public static AudioUniqueID DEPLOYTURRET = new AudioUniqueID(1460706762u);
			public static AudioUniqueID DESTRUCTIONBIG = new AudioUniqueID(3684192227u);
			public static AudioUniqueID DESTRUCTIONMEDIUM = new AudioUniqueID(3414524114u);
			public static AudioUniqueID DESTRUCTIONSMALL = new AudioUniqueID(241581988u);
			public static AudioUniqueID DOOROPEN = new AudioUniqueID(1404805401u);
			public static AudioUniqueID EGGHATCH = new AudioUniqueID(1636804894u);
			public static AudioUniqueID EGGPREPARE = new AudioUniqueID(2856931829u);
			public static AudioUniqueID ELECTRICALSPARKSEFFECT = new AudioUniqueID(2253134278u);
			public static AudioUniqueID ENDTURNCLICK = new AudioUniqueID(1671430791u);
			public static AudioUniqueID EXPLODE = new AudioUniqueID(948631664u);
			public static AudioUniqueID FACEHUGGERACTIVATE = new AudioUniqueID(293253859u);
			public static AudioUniqueID FACEHUGGERATTACK = new AudioUniqueID(586185244u);
			public static AudioUniqueID FACEHUGGERFACEHUG = new AudioUniqueID(2197568917u);
			public static AudioUniqueID FACEHUGGERSCREAM = new AudioUniqueID(4052274243u);
			public static AudioUniqueID FACEHUGGERSPAWN = new AudioUniqueID(3369668077u);
			public static AudioUniqueID FIREENVIRONMENT = new AudioUniqueID(3937417436u);
			public static AudioUniqueID FIREENVIRONMENTSIZZLEOUT = new AudioUniqueID(3683859527u);
			public static AudioUniqueID FIREENVIRONMENTSTOP = new AudioUniqueID(3676575668u);
			public static AudioUniqueID FOOTSTEP = new AudioUniqueID(1866025847u);
			public static AudioUniqueID FOOTSTEPIDLE = new AudioUniqueID(3545578929u);
			/// <summary>
			/// The start and stop entries are separate numbers with no link in code, 276039877
			/// against 3278657383 here. Code that uses one must reach for the matching entry
			/// itself; nothing here pairs them. The same holds for the other START/STOP and
			/// START/END pairs below, such as JETSTART/JETSTOP and GOOLOOPSTART/GOOLOOPEND.
			/// </summary>
			public static AudioUniqueID GEOSCAPEMUSICSTART = new AudioUniqueID(276039877u);
			public static AudioUniqueID GEOSCAPEMUSICSTOP = new AudioUniqueID(3278657383u);
			public static AudioUniqueID GOOLOOPEND = new AudioUniqueID(3772267395u);
			public static AudioUniqueID GOOLOOPSTART = new AudioUniqueID(959548760u);
			public static AudioUniqueID HEALTARGETEFFECT = new AudioUniqueID(3865480651u);
			public static AudioUniqueID HIGHALERTSTART = new AudioUniqueID(3458614287u);
			public static AudioUniqueID IMPACTHIT = new AudioUniqueID(4085412814u);
			public static AudioUniqueID INACTIVEDISABLED = new AudioUniqueID(3254522890u);
			public static AudioUniqueID INDAMBIENCESTART = new AudioUniqueID(3975849556u);
			public static AudioUniqueID INTROREVEAL = new AudioUniqueID(2504161242u);
			public static AudioUniqueID JETPREP = new AudioUniqueID(2447547207u);
			public static AudioUniqueID JETSTART = new AudioUniqueID(4199215674u);
			public static AudioUniqueID JETSTOP = new AudioUniqueID(1061513810u);
			public static AudioUniqueID JUMPCLOTH = new AudioUniqueID(3590080623u);
			public static AudioUniqueID JUMPHARD = new AudioUniqueID(3154966314u);
			public static AudioUniqueID JUMPSOFT = new AudioUniqueID(2463481869u);
			public static AudioUniqueID MAINMENUCLICK = new AudioUniqueID(3513598505u);
			public static AudioUniqueID MAINMENUENTER = new AudioUniqueID(353028923u);
			public static AudioUniqueID MAINMENUMUSICSTART = new AudioUniqueID(799408924u);
			public static AudioUniqueID MAINMENUMUSICSTOP = new AudioUniqueID(2144049648u);
			public static AudioUniqueID MANUFACTUREITEM = new AudioUniqueID(3305037821u);
			public static AudioUniqueID MASTERFADEIN = new AudioUniqueID(562188192u);
			public static AudioUniqueID MASTERFADEOUT = new AudioUniqueID(1730666855u);
			public static AudioUniqueID MELEEIMPACT = new AudioUniqueID(2338294401u);
			public static AudioUniqueID MELEESHOCK = new AudioUniqueID(790226687u);
			public static AudioUniqueID MENUCLICK = new AudioUniqueID(3711598968u);
			public static AudioUniqueID MENUENTER = new AudioUniqueID(3648723378u);
			public static AudioUniqueID MISTLOOPEND = new AudioUniqueID(993191247u);
			public static AudioUniqueID MISTLOOPSTART = new AudioUniqueID(1976069036u);
			public static AudioUniqueID MUTOGBERSERK = new AudioUniqueID(3915581255u);
			public static AudioUniqueID MUTOGDEVOUR = new AudioUniqueID(3226554494u);
			public static AudioUniqueID MUTOGTONGUELASH = new AudioUniqueID(3007103727u);
			public static AudioUniqueID OBJECTIVEREACHED = new AudioUniqueID(1185218904u);
			public static AudioUniqueID OUTDOORREVERB = new AudioUniqueID(3250445679u);
			public static AudioUniqueID OVERWATCHACTIVATED = new AudioUniqueID(450482077u);
			public static AudioUniqueID PLAYERTURNSTART = new AudioUniqueID(3618869941u);
			public static AudioUniqueID PREPFIRE = new AudioUniqueID(3739294260u);
			public static AudioUniqueID PROJECTILEEND = new AudioUniqueID(2428795347u);
			public static AudioUniqueID PROJECTILEIMPACT = new AudioUniqueID(2610481602u);
			public static AudioUniqueID PROJECTILESTART = new AudioUniqueID(2423083624u);
			public static AudioUniqueID QUEENCLOTHLONG = new AudioUniqueID(2347050041u);
			public static AudioUniqueID RELOAD = new AudioUniqueID(456382354u);
			public static AudioUniqueID RESAMBIENCESTART = new AudioUniqueID(635410307u);
			public static AudioUniqueID SCARABDOORCLOSE = new AudioUniqueID(128344849u);
			public static AudioUniqueID SCARABDOOROPEN = new AudioUniqueID(292245523u);
			public static AudioUniqueID SCARABMOVEEND = new AudioUniqueID(305704143u);
			public static AudioUniqueID SCARABMOVESTART = new AudioUniqueID(4147789612u);
			public static AudioUniqueID SCARABTURNINPLACE = new AudioUniqueID(1397755576u);
			public static AudioUniqueID SCAVAMBIENCESTART = new AudioUniqueID(2874645854u);
			public static AudioUniqueID SCRAPITEM = new AudioUniqueID(364415801u);
			public static AudioUniqueID SENTINELHATCHACTIVATE = new AudioUniqueID(420853902u);
			public static AudioUniqueID SENTINELHATCHPREPARE = new AudioUniqueID(3115991150u);
			public static AudioUniqueID SENTINELMISTACTIVATE = new AudioUniqueID(1926567317u);
			public static AudioUniqueID SENTINELMISTPREPARE = new AudioUniqueID(1267784255u);
			public static AudioUniqueID SENTINELTERRORACTIVATE = new AudioUniqueID(3288468500u);
			public static AudioUniqueID SENTINELTERRORPREPARE = new AudioUniqueID(1174881680u);
			public static AudioUniqueID SETTINGSCLOSE = new AudioUniqueID(3345322458u);
			public static AudioUniqueID SETTINGSOPEN = new AudioUniqueID(571666398u);
			public static AudioUniqueID SHIPCLICK = new AudioUniqueID(817963861u);
			public static AudioUniqueID SHIPMOVEEND = new AudioUniqueID(1520939443u);
			public static AudioUniqueID SHIPMOVESTART = new AudioUniqueID(4256359240u);
			public static AudioUniqueID SHOOTLOOPEND = new AudioUniqueID(3625357743u);
			public static AudioUniqueID SHOOTSHOT = new AudioUniqueID(2207650502u);
			public static AudioUniqueID SHOWWINDOW = new AudioUniqueID(3225482154u);
			public static AudioUniqueID SIRENPSYSCREAM = new AudioUniqueID(1340437531u);
			public static AudioUniqueID SLIDE = new AudioUniqueID(3686556480u);
			public static AudioUniqueID SOLDIERCLICK = new AudioUniqueID(1128513427u);
			public static AudioUniqueID SOLDIERCLOTHSLIDE = new AudioUniqueID(1725450254u);
			public static AudioUniqueID SOLDIERENTER = new AudioUniqueID(3978667233u);
			public static AudioUniqueID SPOTLIGHTELECTRICHUM = new AudioUniqueID(2372638276u);
			public static AudioUniqueID STARTATTACK = new AudioUniqueID(2471346847u);
			/// <summary>
			/// STINGERHIGH and STINGERLOW are event ids and carry numbers unrelated to
			/// TRIGGERS.HIGHSTINGER and TRIGGERS.LOWSTINGER (2852148177 against 1993850665 for the
			/// high pair). Picking from the wrong class compiles cleanly but yields a different id.
			/// </summary>
			public static AudioUniqueID STINGERHIGH = new AudioUniqueID(2852148177u);
			public static AudioUniqueID STINGERLOW = new AudioUniqueID(1948453429u);
			public static AudioUniqueID STOPALL = new AudioUniqueID(3086540886u);
			public static AudioUniqueID TACTICALMUSICENEMYTURN = new AudioUniqueID(4108154888u);
			public static AudioUniqueID TACTICALMUSICPLAYERTURN = new AudioUniqueID(2427152253u);
			public static AudioUniqueID TACTICALMUSICSTART = new AudioUniqueID(2051387629u);
			public static AudioUniqueID TACTICALMUSICSTOP = new AudioUniqueID(3478554415u);
			public static AudioUniqueID TARGETCLICK = new AudioUniqueID(2655720822u);
			public static AudioUniqueID TARGETNOTVISIBLEENTER = new AudioUniqueID(4275122221u);
			public static AudioUniqueID TARGETVISIBLEENTER = new AudioUniqueID(3842668854u);
			public static AudioUniqueID TECHHEALOTHER = new AudioUniqueID(1120362479u);
			public static AudioUniqueID TECHHEALSELF = new AudioUniqueID(2385381029u);
			public static AudioUniqueID TECHLARVAREMOVE = new AudioUniqueID(433072029u);
			public static AudioUniqueID TECHREPAIR = new AudioUniqueID(2095930706u);
			public static AudioUniqueID THROW = new AudioUniqueID(745179803u);
			public static AudioUniqueID TIMEPAUSE = new AudioUniqueID(1523638616u);
			public static AudioUniqueID TIMERESUME = new AudioUniqueID(3673597011u);
			public static AudioUniqueID TOWERCREAKHEAVY = new AudioUniqueID(2953865941u);
			public static AudioUniqueID TOWERCREAKLIGHT = new AudioUniqueID(2963852028u);
			public static AudioUniqueID TOWERCREAKMEDIUM = new AudioUniqueID(2371270661u);
			public static AudioUniqueID TREESMOVE = new AudioUniqueID(1263426831u);
			public static AudioUniqueID TURRETROTATE = new AudioUniqueID(3466212426u);
			public static AudioUniqueID TURRETROTATESTOP = new AudioUniqueID(3890167954u);
			public static AudioUniqueID UILOAD = new AudioUniqueID(3822724547u);
			public static AudioUniqueID UIPICKUP = new AudioUniqueID(2191038231u);
			public static AudioUniqueID UIPUTDOWN = new AudioUniqueID(230437890u);
			public static AudioUniqueID UNDEPLOYTURRET = new AudioUniqueID(2355026607u);
			public static AudioUniqueID VOICEACTIVATE = new AudioUniqueID(1313448458u);
			public static AudioUniqueID VOICEBLEEDING = new AudioUniqueID(4236202589u);
			public static AudioUniqueID VOICEDASH = new AudioUniqueID(3517109765u);
			public static AudioUniqueID VOICEDEATH = new AudioUniqueID(1532118765u);
			public static AudioUniqueID VOICEDEPLOY = new AudioUniqueID(807471800u);
			public static AudioUniqueID VOICEENEMYKILLED = new AudioUniqueID(3852311692u);
			public static AudioUniqueID VOICEENEMYSPOTTED = new AudioUniqueID(2534415738u);
			public static AudioUniqueID VOICEEXERT = new AudioUniqueID(2383742365u);
			public static AudioUniqueID VOICEFIREWEAPON = new AudioUniqueID(4287176213u);
			public static AudioUniqueID VOICEFUMBLE = new AudioUniqueID(3918525858u);
			public static AudioUniqueID VOICEGRUNT = new AudioUniqueID(2561623229u);
			public static AudioUniqueID VOICEHEALING = new AudioUniqueID(134629013u);
			public static AudioUniqueID VOICEHIDE = new AudioUniqueID(1829986593u);
			public static AudioUniqueID VOICEHURT = new AudioUniqueID(2195842926u);
			public static AudioUniqueID VOICELAUNCHDAMAGE = new AudioUniqueID(3128078559u);
			public static AudioUniqueID VOICELEGDISABLED = new AudioUniqueID(1446204527u);
			public static AudioUniqueID VOICEMELEEATTACK = new AudioUniqueID(3357897343u);
			public static AudioUniqueID VOICEMINDFRAGGED = new AudioUniqueID(1212789523u);
			public static AudioUniqueID VOICEMINORINJURY = new AudioUniqueID(2762958713u);
			public static AudioUniqueID VOICEMISSED = new AudioUniqueID(1272475506u);
			public static AudioUniqueID VOICEMOVE = new AudioUniqueID(3370619694u);
			public static AudioUniqueID VOICEOVERWATCH = new AudioUniqueID(3860844404u);
			public static AudioUniqueID VOICEPANIC = new AudioUniqueID(4131661618u);
			public static AudioUniqueID VOICEQUEENINSTILLFRENZY = new AudioUniqueID(2270882724u);
			public static AudioUniqueID VOICEQUEENMISTHURT = new AudioUniqueID(842242509u);
			public static AudioUniqueID VOICEQUEENSCREAM = new AudioUniqueID(4005098118u);
			public static AudioUniqueID VOICERALLY = new AudioUniqueID(4159958575u);
			public static AudioUniqueID VOICERECOVER = new AudioUniqueID(1515926235u);
			public static AudioUniqueID VOICERELOAD = new AudioUniqueID(1507556238u);
			public static AudioUniqueID VOICEREPAIR = new AudioUniqueID(1689176758u);
			public static AudioUniqueID VOICERETRIEVE = new AudioUniqueID(2884513393u);
			public static AudioUniqueID VOICESELECT = new AudioUniqueID(219119969u);
			public static AudioUniqueID VOICESERIOUSINJURY = new AudioUniqueID(3711235132u);
			public static AudioUniqueID VOICESHIELDBUFF = new AudioUniqueID(326620709u);
			public static AudioUniqueID VOICESHIELDBUFFDISABLED = new AudioUniqueID(1113498549u);
			public static AudioUniqueID VOICESHOOTING = new AudioUniqueID(778571974u);
			public static AudioUniqueID VOICESKILLUSE = new AudioUniqueID(1337772737u);
			public static AudioUniqueID VOICESUCCESSFULATTACK = new AudioUniqueID(2420443987u);
			public static AudioUniqueID VOICETAUNT = new AudioUniqueID(1842600203u);
			public static AudioUniqueID VOICEWEAPONDISABLED = new AudioUniqueID(3897284945u);
			public static AudioUniqueID WATERPIPE = new AudioUniqueID(3334886750u);
			public static AudioUniqueID WEPWHEELCLICK = new AudioUniqueID(2216430220u);
			public static AudioUniqueID WEPWHEELENTER = new AudioUniqueID(1717965710u);
			public static AudioUniqueID WINDALIENSTART = new AudioUniqueID(1406687076u);
			public static AudioUniqueID WINDGENERICSTART = new AudioUniqueID(1270553202u);

		}

		#endregion

		#region States

		/// <summary>
		/// Each subgroup here pairs a GROUP number with an inner STATE class of values. The nesting
		/// is the only thing that ties a value to its group: every field is an AudioUniqueID, so
		/// passing REVERB.GROUP with a TACTICALMUSIC value compiles without complaint. Keep each
		/// value beside the GROUP it belongs with when adding entries.
		/// </summary>
		public static class STATES
		{
			public static class REVERB
			{
				/// <summary>
				/// This group number, 348963605, differs from SWITCHES.REVERBCONTROL.GROUP
				/// (844144800), even though both classes declare INDOORS and OUTDOORS with
				/// identical numbers. The GROUP is therefore what tells the state use apart from
				/// the switch use.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(348963605u);

				public static class STATE
				{
					/// <summary>
					/// INDOORS and OUTDOORS carry the same numbers as
					/// SWITCHES.REVERBCONTROL.SWITCH.INDOORS and OUTDOORS (4103860031 and
					/// 2730119150). Code keyed by the raw number alone can't tell these pairs
					/// apart. For example, a Dictionary keyed by the uint that gets both INDOORS
					/// entries through Add throws ArgumentException on the second.
					/// </summary>
					public static AudioUniqueID INDOORS = new AudioUniqueID(4103860031u);
					public static AudioUniqueID OUTDOORS = new AudioUniqueID(2730119150u);
				}
			}
			public static class TACTICALMUSIC
			{
				/// <summary>
				/// This number, 3831715167, is the same one BANKS.TACTICALMUSIC holds. A state
				/// group and a bank share an id here, so a table that mixes categories and is keyed
				/// by number alone would merge the two.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(3831715167u);

				public static class STATE
				{
					/// <summary>
					/// ENEMYTURN and PLAYERTURN are only meaningful with TACTICALMUSIC.GROUP above.
					/// Nothing here records which of the two is current; that lives with whatever
					/// code selects them.
					/// </summary>
					public static AudioUniqueID ENEMYTURN = new AudioUniqueID(3910358102u);
					public static AudioUniqueID PLAYERTURN = new AudioUniqueID(2946975767u);
				}
			}
		}

		#endregion

		#region Switches

		/// <summary>
		/// Each subgroup declares a GROUP number and an inner SWITCH class of values, the same
		/// shape as STATES. Several values repeat across subgroups with identical numbers, such as
		/// NORMAL, HEAVY, CIVILIAN and ARMOR, and the materials lists, so a value's number alone
		/// doesn't say which group it came from. The GROUP passed alongside it does. Every field
		/// shares one type, so a mismatched group and value compile without error.
		/// </summary>
		public static class SWITCHES
		{
			public static class CHARACTER
			{
				/// <summary>
				/// The group number for the CHARACTER values below, unlike the number of any other
				/// group in this file.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(436743010u);

				public static class SWITCH
				{
					/// <summary>
					/// ARMADILLO, MUTOG and SCARAB here share their numbers with the BANKS entries
					/// of the same names (1210584342, 3891821679 and 753830019). A switch value and
					/// a bank id are thus equal as numbers, and only the context in which they're
					/// passed separates them.
					/// </summary>
					public static AudioUniqueID ARMADILLO = new AudioUniqueID(1210584342u);
					public static AudioUniqueID ASSAULT = new AudioUniqueID(1573182550u);
					public static AudioUniqueID BAREFOOT = new AudioUniqueID(1992141533u);
					public static AudioUniqueID BERSERKER = new AudioUniqueID(3568978332u);
					public static AudioUniqueID CHIRON = new AudioUniqueID(1887243310u);
					/// <summary>
					/// CIVILIAN has the number 268415530, the same as FACTIONS.SWITCH.CIVILIAN. The
					/// two stay distinct only through the GROUP they're paired with.
					/// </summary>
					public static AudioUniqueID CIVILIAN = new AudioUniqueID(268415530u);
					public static AudioUniqueID CRABMAN = new AudioUniqueID(2643061793u);
					public static AudioUniqueID CRABMANCHAMBER = new AudioUniqueID(956828253u);
					public static AudioUniqueID FIREWORM = new AudioUniqueID(3737569348u);
					public static AudioUniqueID FIREWORMEGG = new AudioUniqueID(1463975715u);
					public static AudioUniqueID FISHMAN = new AudioUniqueID(2701741797u);
					/// <summary>
					/// HEAVY, 2732489590, is also LEGMUTATION.SWITCH.HEAVY's number.
					/// </summary>
					public static AudioUniqueID HEAVY = new AudioUniqueID(2732489590u);
					public static AudioUniqueID INFILTRATOR = new AudioUniqueID(2449392567u);
					public static AudioUniqueID MECHA = new AudioUniqueID(3125191939u);
					/// <summary>
					/// MINDFRAGGER's number is just 10 above FACEMUTATIONS.SWITCH.MINDFRAGGED's
					/// (2929001369 against 2929001359). A one-digit slip when copying either
					/// literal can land on the other declared id rather than on an obviously
					/// unknown one. Check both when editing.
					/// </summary>
					public static AudioUniqueID MINDFRAGGER = new AudioUniqueID(2929001369u);
					public static AudioUniqueID MINDFRAGGEREGG = new AudioUniqueID(3042625184u);
					public static AudioUniqueID MUTOG = new AudioUniqueID(3891821679u);
					public static AudioUniqueID PRIEST = new AudioUniqueID(4270916780u);
					public static AudioUniqueID QUEEN = new AudioUniqueID(2103255561u);
					public static AudioUniqueID SCARAB = new AudioUniqueID(753830019u);
					public static AudioUniqueID SENTINELHATCH = new AudioUniqueID(3766411445u);
					public static AudioUniqueID SENTINELMIST = new AudioUniqueID(3164710186u);
					public static AudioUniqueID SENTINELTERROR = new AudioUniqueID(2792350875u);
					public static AudioUniqueID SIREN = new AudioUniqueID(734002816u);
					public static AudioUniqueID SNIPER = new AudioUniqueID(2550763292u);
					public static AudioUniqueID SWARMER = new AudioUniqueID(3139990934u);
					public static AudioUniqueID SWARMEREGG = new AudioUniqueID(1932644193u);
					public static AudioUniqueID TECHNICIANTURRET = new AudioUniqueID(349229637u);
				}
			}
			public static class CONTROLTYPE
			{
				/// <summary>
				/// Only the two values below sit under this group.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(80774728u);

				public static class SWITCH
				{
					public static AudioUniqueID AICONTROLLED = new AudioUniqueID(3297605945u);
					public static AudioUniqueID PLAYERCONTROLLED = new AudioUniqueID(1497645020u);
				}
			}
			public static class ENVIRONMENTAL
			{
				/// <summary>
				/// Same GROUP-and-values shape; these values are distinct from the MATERIALS
				/// numbers.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(1973600711u);

				public static class SWITCH
				{
					public static AudioUniqueID CRABMANSPAWNINGPOOL = new AudioUniqueID(3480660584u);
					public static AudioUniqueID CRATE = new AudioUniqueID(3098439042u);
					public static AudioUniqueID NJGENERATOR = new AudioUniqueID(3594984032u);
				}
			}
			public static class FACEMUTATIONS
			{
				public static AudioUniqueID GROUP = new AudioUniqueID(3511698902u);

				public static class SWITCH
				{
					/// <summary>
					/// Compare MINDFRAGGER in CHARACTER, whose number differs from this one only in
					/// the tens digit.
					/// </summary>
					public static AudioUniqueID MINDFRAGGED = new AudioUniqueID(2929001359u);
					public static AudioUniqueID MUTATED = new AudioUniqueID(378350497u);
					/// <summary>
					/// NORMAL carries 1160234136 here, in LEGMUTATION and in MINDSTATE alike. The
					/// three uses are told apart solely by the GROUP they go with: 3511698902,
					/// 3492307570 or 2023837080.
					/// </summary>
					public static AudioUniqueID NORMAL = new AudioUniqueID(1160234136u);
				}
			}
			public static class FACTIONS
			{
				/// <summary>
				/// CIVILIAN below repeats the CHARACTER switch number. The remaining faction values
				/// appear nowhere else in the file.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(3251865194u);

				public static class SWITCH
				{
					public static AudioUniqueID ALIEN = new AudioUniqueID(873374482u);
					public static AudioUniqueID ANU = new AudioUniqueID(1067198633u);
					public static AudioUniqueID CIVILIAN = new AudioUniqueID(268415530u);
					public static AudioUniqueID INDEPENDENT = new AudioUniqueID(2410435045u);
					public static AudioUniqueID NEWJERICHO = new AudioUniqueID(1248688979u);
					public static AudioUniqueID PHOENIXPOINT = new AudioUniqueID(4107067948u);
					public static AudioUniqueID SYNEDRION = new AudioUniqueID(3580089754u);
					public static AudioUniqueID WILDBEAST = new AudioUniqueID(575791938u);
				}
			}
			public static class LEGMUTATION
			{
				public static AudioUniqueID GROUP = new AudioUniqueID(3492307570u);

				public static class SWITCH
				{
					/// <summary>
					/// HEAVY matches CHARACTER.SWITCH.HEAVY, and NORMAL matches the NORMAL values
					/// in FACEMUTATIONS and MINDSTATE. LIGHT's number appears only here.
					/// </summary>
					public static AudioUniqueID HEAVY = new AudioUniqueID(2732489590u);
					public static AudioUniqueID LIGHT = new AudioUniqueID(1935470627u);
					public static AudioUniqueID NORMAL = new AudioUniqueID(1160234136u);
				}
			}
			public static class MATERIALS
			{
				/// <summary>
				/// The widest material list. All eight values of STEPMATERIALS_SWITCH_GROUP
				/// reappear here with the same numbers: CONCRETE, GRAVEL, HANDLADDER, LAMINATED,
				/// METAL, PLATFORM, WATER and WOOD. Entries such as ARMOR, GLASS or ORGANIC have no
				/// counterpart there. The two classes still have different GROUP numbers,
				/// 4050929301 and 4099575466.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(4050929301u);

				public static class SWITCH
				{
					/// <summary>
					/// ARMOR shares 662199250 with UIEQUIPMENT.SWITCH.ARMOR.
					/// </summary>
					public static AudioUniqueID ARMOR = new AudioUniqueID(662199250u);
					public static AudioUniqueID ARMORCHITIN = new AudioUniqueID(3252947605u);
					public static AudioUniqueID BARREL = new AudioUniqueID(442447909u);
					public static AudioUniqueID BODY = new AudioUniqueID(1845389165u);
					public static AudioUniqueID BONYROCKY = new AudioUniqueID(559855393u);
					public static AudioUniqueID CONCRETE = new AudioUniqueID(841620460u);
					public static AudioUniqueID GLASS = new AudioUniqueID(2449969375u);
					public static AudioUniqueID GRAVEL = new AudioUniqueID(2185786256u);
					public static AudioUniqueID HANDLADDER = new AudioUniqueID(4201991914u);
					public static AudioUniqueID LAMINATED = new AudioUniqueID(236632680u);
					public static AudioUniqueID METAL = new AudioUniqueID(2473969246u);
					public static AudioUniqueID ORGANIC = new AudioUniqueID(2934663280u);
					public static AudioUniqueID PLATFORM = new AudioUniqueID(4035573696u);
					public static AudioUniqueID WATER = new AudioUniqueID(2654748154u);
					public static AudioUniqueID WOOD = new AudioUniqueID(2058049674u);
				}
			}
			public static class MINDSTATE
			{
				public static AudioUniqueID GROUP = new AudioUniqueID(2023837080u);

				public static class SWITCH
				{
					public static AudioUniqueID CONFIDENT = new AudioUniqueID(4128862019u);
					public static AudioUniqueID NORMAL = new AudioUniqueID(1160234136u);
					public static AudioUniqueID STRESSED = new AudioUniqueID(3309335698u);
				}
			}
			public static class PROFILES
			{
				/// <summary>
				/// The four VOICE values below don't follow their index. VOICE1 is 3313685170, yet
				/// VOICE1 plus one gives 3313685171, not VOICE2's 3313685169; VOICE4 is 3313685175.
				/// Code that picks a profile from a number 1 to 4 has to map each index to its
				/// field explicitly, not add an offset.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(2638197539u);

				public static class SWITCH
				{
					public static AudioUniqueID VOICE1 = new AudioUniqueID(3313685170u);
					public static AudioUniqueID VOICE2 = new AudioUniqueID(3313685169u);
					public static AudioUniqueID VOICE3 = new AudioUniqueID(3313685168u);
					public static AudioUniqueID VOICE4 = new AudioUniqueID(3313685175u);
				}
			}
			public static class REVERBCONTROL
			{
				/// <summary>
				/// This group, 844144800, is what separates these INDOORS and OUTDOORS values from
				/// the identical numbers under STATES.REVERB.STATE.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(844144800u);

				public static class SWITCH
				{
					public static AudioUniqueID INDOORS = new AudioUniqueID(4103860031u);
					public static AudioUniqueID OUTDOORS = new AudioUniqueID(2730119150u);
				}
			}
			public static class SOLDIERSEX
			{
				/// <summary>
				/// Only the two values below sit under this group.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(4267594883u);

				public static class SWITCH
				{
					public static AudioUniqueID FEMALE = new AudioUniqueID(2204441813u);
					public static AudioUniqueID MALE = new AudioUniqueID(3111576190u);
				}
			}
			/// <summary>
			/// Every value here equals the MATERIALS value of the same name. Passing
			/// MATERIALS.SWITCH.METAL's number with this GROUP therefore gives the same result as
			/// passing this class's METAL. MATERIALS entries without a counterpart here, such as
			/// ARMOR, GLASS or BODY, have no matching value under this GROUP.
			/// </summary>
			public static class STEPMATERIALS_SWITCH_GROUP
			{
				public static AudioUniqueID GROUP = new AudioUniqueID(4099575466u);

				public static class SWITCH
				{
					public static AudioUniqueID CONCRETE = new AudioUniqueID(841620460u);
					public static AudioUniqueID GRAVEL = new AudioUniqueID(2185786256u);
					public static AudioUniqueID HANDLADDER = new AudioUniqueID(4201991914u);
					public static AudioUniqueID LAMINATED = new AudioUniqueID(236632680u);
					public static AudioUniqueID METAL = new AudioUniqueID(2473969246u);
					public static AudioUniqueID PLATFORM = new AudioUniqueID(4035573696u);
					public static AudioUniqueID WATER = new AudioUniqueID(2654748154u);
					public static AudioUniqueID WOOD = new AudioUniqueID(2058049674u);
				}
			}
			public static class UIEQUIPMENT
			{
				/// <summary>
				/// ARMOR below repeats MATERIALS.SWITCH.ARMOR's number; the other equipment values
				/// are unique to this class.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(3925641437u);

				public static class SWITCH
				{
					public static AudioUniqueID AMMO = new AudioUniqueID(3554434311u);
					public static AudioUniqueID ARMOR = new AudioUniqueID(662199250u);
					public static AudioUniqueID GRENADE = new AudioUniqueID(3255686181u);
					public static AudioUniqueID MELEE = new AudioUniqueID(3208241451u);
					public static AudioUniqueID MOUNT = new AudioUniqueID(573176632u);
					public static AudioUniqueID RANGE = new AudioUniqueID(1911674748u);
					public static AudioUniqueID TECH = new AudioUniqueID(3425445029u);
				}
			}
			public static class WEAPONS
			{
				/// <summary>
				/// The longest SWITCH list. Each weapon value is used together with WEAPONS.GROUP
				/// (1467963052), and none of these numbers repeats elsewhere in the file.
				/// </summary>
				public static AudioUniqueID GROUP = new AudioUniqueID(1467963052u);

				public static class SWITCH
				{
					public static AudioUniqueID BANDITTURRETMISSILE = new AudioUniqueID(931584107u);
					public static AudioUniqueID CHIRONFIRELAUNCHER = new AudioUniqueID(2474018422u);
					public static AudioUniqueID CHIRONGOOLAUNCHER = new AudioUniqueID(3935689515u);
					public static AudioUniqueID CHIRONMELEE = new AudioUniqueID(3824523446u);
					public static AudioUniqueID CHIRONMORTARLAUNCHER = new AudioUniqueID(2696514841u);
					public static AudioUniqueID CRABMANGRENADE = new AudioUniqueID(2849535377u);
					public static AudioUniqueID CRABMANGUN = new AudioUniqueID(758980293u);
					public static AudioUniqueID CRABMANPINCER = new AudioUniqueID(1394722984u);
					public static AudioUniqueID CRABMANSPIT = new AudioUniqueID(2506337359u);
					public static AudioUniqueID CROSSBOW = new AudioUniqueID(2523406417u);
					public static AudioUniqueID DARTGUN = new AudioUniqueID(1740404348u);
					public static AudioUniqueID FIREWORMEXPLODE = new AudioUniqueID(781496411u);
					public static AudioUniqueID MELEEMACE = new AudioUniqueID(2820159361u);
					public static AudioUniqueID MUTOGMELEE = new AudioUniqueID(373915793u);
					public static AudioUniqueID NJARMADILLOTURRET = new AudioUniqueID(4081746952u);
					public static AudioUniqueID NJFLAMETHROWER = new AudioUniqueID(2548620795u);
					public static AudioUniqueID NJGAUSSMACHINEGUN = new AudioUniqueID(1153598347u);
					public static AudioUniqueID NJGAUSSRIFLE = new AudioUniqueID(1095570950u);
					public static AudioUniqueID NJGAUSSSNIPER = new AudioUniqueID(1036695405u);
					public static AudioUniqueID NJGRENADE = new AudioUniqueID(3977584985u);
					public static AudioUniqueID NJPDW = new AudioUniqueID(2811806408u);
					public static AudioUniqueID NJPISTOL = new AudioUniqueID(3563327900u);
					public static AudioUniqueID NJROCKETLAUNCHER = new AudioUniqueID(22733321u);
					public static AudioUniqueID NJTECHTENTACLES = new AudioUniqueID(2344934186u);
					public static AudioUniqueID NJTECHTURRET = new AudioUniqueID(8509111u);
					public static AudioUniqueID POISONMACHINEGUN = new AudioUniqueID(3426175150u);
					public static AudioUniqueID PXACIDGRENADE = new AudioUniqueID(2983232436u);
					public static AudioUniqueID PXASSAUTRIFLE = new AudioUniqueID(963041180u);
					public static AudioUniqueID PXFLAMETHROWER = new AudioUniqueID(3326299863u);
					public static AudioUniqueID PXGRENADELAUNCHER = new AudioUniqueID(2985308909u);
					public static AudioUniqueID PXHEAVYCANNON = new AudioUniqueID(2231798537u);
					public static AudioUniqueID PXHEGRENADE = new AudioUniqueID(1718491850u);
					public static AudioUniqueID PXINCENDIARYGRENADE = new AudioUniqueID(261898367u);
					public static AudioUniqueID PXPISTOL = new AudioUniqueID(1830638592u);
					public static AudioUniqueID PXSCARABTURRET = new AudioUniqueID(671878473u);
					public static AudioUniqueID PXSHOTGUN = new AudioUniqueID(1458064009u);
					public static AudioUniqueID PXSNIPER = new AudioUniqueID(4056958748u);
					public static AudioUniqueID PXSTUNROD = new AudioUniqueID(1095111552u);
					public static AudioUniqueID PXVIROPHAGEGRENADE = new AudioUniqueID(222688706u);
					public static AudioUniqueID QUEENMELEE = new AudioUniqueID(3260993919u);
					public static AudioUniqueID QUEENSPITGOO = new AudioUniqueID(453072708u);
					public static AudioUniqueID SIRENINJECTOR = new AudioUniqueID(2354540832u);
					public static AudioUniqueID SIRENSLASHER = new AudioUniqueID(615501478u);
					public static AudioUniqueID SIRENSPIT = new AudioUniqueID(1595464098u);
				}
			}
		}

		#endregion

		#region GameParameters

		/// <summary>
		/// Flat ids with no GROUP. Nothing here holds or limits the values later set under these
		/// ids; only the id numbers are fixed.
		/// </summary>
		public static class GAME_PARAMETERS
		{
			public static AudioUniqueID BARKRANDOMIZER = new AudioUniqueID(3660180266u);
			public static AudioUniqueID CAMERAHEIGHT = new AudioUniqueID(200151049u);
			public static AudioUniqueID DEFMASTER = new AudioUniqueID(3182170204u);
			public static AudioUniqueID ENVIRONMENTVOLUME = new AudioUniqueID(3211196718u);
			public static AudioUniqueID FIREINTENSITY = new AudioUniqueID(1984260376u);
			public static AudioUniqueID MASTERVOLUME = new AudioUniqueID(2918011349u);
			public static AudioUniqueID MUSICVOLUME = new AudioUniqueID(2346531308u);
			public static AudioUniqueID OUTDOORINDOOR = new AudioUniqueID(2814051022u);
			public static AudioUniqueID SFXVOLUME = new AudioUniqueID(988953028u);
			/// <summary>
			/// UI, 1551306167, is the same number as BANKS.UI and BUSSES.UI. Three categories share
			/// one id here, so any table keyed by number across categories merges them.
			/// </summary>
			public static AudioUniqueID UI = new AudioUniqueID(1551306167u);
			public static AudioUniqueID VOICEVOLUME = new AudioUniqueID(414646191u);


		}

		#endregion

		#region Triggers

		/// <summary>
		/// A flat list of two ids. Their numbers differ from EVENTS.STINGERHIGH and
		/// EVENTS.STINGERLOW despite the similar names, so the two classes can't stand in for each
		/// other.
		/// </summary>
		public static class TRIGGERS
		{
			public static AudioUniqueID HIGHSTINGER = new AudioUniqueID(1993850665u);
			public static AudioUniqueID LOWSTINGER = new AudioUniqueID(371500021u);

		}

		#endregion
		
		#region Banks

		/// <summary>
		/// INIT sits first, ahead of an otherwise alphabetical list. Several bank numbers match ids
		/// in other classes: ARMADILLO, MUTOG and SCARAB match CHARACTER switch values,
		/// TACTICALMUSIC matches STATES.TACTICALMUSIC.GROUP, and UI matches GAME_PARAMETERS.UI and
		/// BUSSES.UI.
		/// </summary>
		public static class BANKS
		{
			public static AudioUniqueID INIT = new AudioUniqueID(1355168291u);
			public static AudioUniqueID ALNMAP = new AudioUniqueID(1523752814u);
			/// <summary>
			/// Same number, 1210584342, as SWITCHES.CHARACTER.SWITCH.ARMADILLO.
			/// </summary>
			public static AudioUniqueID ARMADILLO = new AudioUniqueID(1210584342u);
			public static AudioUniqueID BARKS = new AudioUniqueID(2769710370u);
			public static AudioUniqueID DESTRUCTION = new AudioUniqueID(2446376615u);
			public static AudioUniqueID DOORS = new AudioUniqueID(2150196036u);
			public static AudioUniqueID ENVIRONMENTCENTRALHOLE = new AudioUniqueID(1560490709u);
			public static AudioUniqueID ENVIRONMENTCRATES = new AudioUniqueID(672657296u);
			public static AudioUniqueID ENVIRONMENTELECTRICSPARKS = new AudioUniqueID(111958127u);
			public static AudioUniqueID ENVIRONMENTFIRE = new AudioUniqueID(4173378516u);
			public static AudioUniqueID ENVIRONMENTGOO = new AudioUniqueID(323372057u);
			public static AudioUniqueID ENVIRONMENTMIST = new AudioUniqueID(308491159u);
			public static AudioUniqueID ENVIRONMENTSPOTLIGHTHUM = new AudioUniqueID(2689415118u);
			public static AudioUniqueID ENVIRONMENTTOWERS = new AudioUniqueID(200667942u);
			public static AudioUniqueID ENVIRONMENTTREES = new AudioUniqueID(2699262947u);
			public static AudioUniqueID ENVIRONMENTWATERPIPES = new AudioUniqueID(2424375576u);
			public static AudioUniqueID FACEHUGGER = new AudioUniqueID(4095621880u);
			public static AudioUniqueID FOOTSTEPS = new AudioUniqueID(2385628198u);
			public static AudioUniqueID GEOSCAPEMUSIC = new AudioUniqueID(1620160007u);
			public static AudioUniqueID IMPACTS = new AudioUniqueID(1316910230u);
			public static AudioUniqueID INDMAP = new AudioUniqueID(306446418u);
			public static AudioUniqueID INTRO = new AudioUniqueID(1125500713u);
			public static AudioUniqueID JETPACK = new AudioUniqueID(2680315389u);
			public static AudioUniqueID MAINMENUMUSIC = new AudioUniqueID(1991862712u);
			public static AudioUniqueID MEDKIT = new AudioUniqueID(2983074611u);
			public static AudioUniqueID MOVEMENTS = new AudioUniqueID(3847058213u);
			/// <summary>
			/// Same number, 3891821679, as SWITCHES.CHARACTER.SWITCH.MUTOG.
			/// </summary>
			public static AudioUniqueID MUTOG = new AudioUniqueID(3891821679u);
			public static AudioUniqueID RESMAP = new AudioUniqueID(887446277u);
			/// <summary>
			/// Same number, 753830019, as SWITCHES.CHARACTER.SWITCH.SCARAB.
			/// </summary>
			public static AudioUniqueID SCARAB = new AudioUniqueID(753830019u);
			public static AudioUniqueID SCAVMAP = new AudioUniqueID(3104174296u);
			public static AudioUniqueID SENTINELS = new AudioUniqueID(2428477776u);
			public static AudioUniqueID SHOTS = new AudioUniqueID(2618766508u);
			/// <summary>
			/// Same number, 3831715167, as STATES.TACTICALMUSIC.GROUP.
			/// </summary>
			public static AudioUniqueID TACTICALMUSIC = new AudioUniqueID(3831715167u);
			public static AudioUniqueID TECHNICIANNJ = new AudioUniqueID(3899683283u);
			public static AudioUniqueID TECHTURRET = new AudioUniqueID(3793456627u);
			public static AudioUniqueID UI = new AudioUniqueID(1551306167u);
			public static AudioUniqueID UIGEOSCAPE = new AudioUniqueID(3990131660u);
			public static AudioUniqueID WINDMAP = new AudioUniqueID(304065927u);

		}

		#endregion

		#region Busses

		/// <summary>
		/// A flat list of bus ids. UI here repeats the shared 1551306167, while the other bus
		/// numbers are unique to this class.
		/// </summary>
		public static class BUSSES
		{
			public static AudioUniqueID ENVIRONMENT = new AudioUniqueID(1229948536u);
			public static AudioUniqueID MAPENVIRONMENT = new AudioUniqueID(2685720568u);
			public static AudioUniqueID MASTER_AUDIO_BUS = new AudioUniqueID(3803692087u);
			public static AudioUniqueID MUSIC = new AudioUniqueID(3991942870u);
			public static AudioUniqueID SFX = new AudioUniqueID(393239870u);
			public static AudioUniqueID UI = new AudioUniqueID(1551306167u);
			/// <summary>
			/// VOICES, 3313685232, sits close to the PROFILES VOICE1 to VOICE4 numbers (3313685168
			/// to 3313685175) but equals none of them. A bus id and a profile value can't be
			/// swapped by accident through a shared number.
			/// </summary>
			public static AudioUniqueID VOICES = new AudioUniqueID(3313685232u);

		}

		#endregion

		#region AudioDevices

		/// <summary>
		/// A flat list of two device ids. Neither number appears elsewhere in the file.
		/// </summary>
		public static class AUDIO_DEVICES
		{
			public static AudioUniqueID NO_OUTPUT = new AudioUniqueID(2317455096u);
			public static AudioUniqueID SYSTEM = new AudioUniqueID(3859886410u);

		}

		#endregion

	}

}
