/*
 * Lists the homing methods as 36 consecutive values, 0 through 35. Each value carries two resource
 * keys built from its own index: HomingMethodNDirection for the displayed name and DescriptionN
 * for the explanation, both looked up in Properties.Resources. The member name, the value and both
 * keys share one number, so the displayed text never depends on the C# identifier. Because the
 * keys are plain strings, the compiler does not catch a misspelt key.
 */
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.LinearHoming.Enumerations
{
    /// <summary>
    /// 线性归零方式: the id written to Pn680 (0-35); name and description come from the part's resources.
    /// </summary>
    public enum HomingMethodMode
    {
        /// <summary>
        /// Value 0 is also default(HomingMethodMode), so a field of this type that was never
        /// assigned reads as HomingMethod0 rather than as an undefined value.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod0Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description0")]
        HomingMethod0 = 0,

        /// <summary>
        /// Every value is written out instead of being implied by position, so moving members
        /// around does not change the number a member stands for.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod1Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description1")]
        HomingMethod1 = 1,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod2Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description2")]
        HomingMethod2 = 2,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod3Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description3")]
        HomingMethod3 = 3,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod4Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description4")]
        HomingMethod4 = 4,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod5Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description5")]
        HomingMethod5 = 5,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod6Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description6")]
        HomingMethod6 = 6,

        /// <summary>
        /// The enum keeps the default underlying type int, so converting to and from the integer id
        /// needs only a cast.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod7Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description7")]
        HomingMethod7 = 7,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod8Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description8")]
        HomingMethod8 = 8,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod9Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description9")]
        HomingMethod9 = 9,

        /// <summary>
        /// From here on the index has two digits, and the keys follow the same pattern without zero
        /// padding, for example HomingMethod10Direction and Description10.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod10Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description10")]
        HomingMethod10 = 10,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod11Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description11")]
        HomingMethod11 = 11,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod12Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description12")]
        HomingMethod12 = 12,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod13Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description13")]
        HomingMethod13 = 13,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod14Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description14")]
        HomingMethod14 = 14,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod15Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description15")]
        HomingMethod15 = 15,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod16Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description16")]
        HomingMethod16 = 16,

        /// <summary>
        /// Both attributes name Properties.Resources, which from this namespace resolves to the
        /// LinearHoming.Properties resources of this part.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod17Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description17")]
        HomingMethod17 = 17,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod18Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description18")]
        HomingMethod18 = 18,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod19Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description19")]
        HomingMethod19 = 19,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod20Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description20")]
        HomingMethod20 = 20,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod21Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description21")]
        HomingMethod21 = 21,

        /// <summary>
        /// C# accepts two members with the same value. A new member given an existing number would
        /// share that value, and ToString or Enum.GetName would then return only one of the two
        /// names.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod22Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description22")]
        HomingMethod22 = 22,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod23Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description23")]
        HomingMethod23 = 23,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod24Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description24")]
        HomingMethod24 = 24,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod25Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description25")]
        HomingMethod25 = 25,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod26Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description26")]
        HomingMethod26 = 26,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod27Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description27")]
        HomingMethod27 = 27,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod28Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description28")]
        HomingMethod28 = 28,

        /// <summary>
        /// Renaming a member changes what ToString returns and what Enum.Parse accepts, but it
        /// changes neither the number nor the resource keys, so the displayed text stays the same.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod29Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description29")]
        HomingMethod29 = 29,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod30Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description30")]
        HomingMethod30 = 30,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod31Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description31")]
        HomingMethod31 = 31,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod32Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description32")]
        HomingMethod32 = 32,

        /// <summary>
        /// A member added after the last one needs HomingMethod36Direction and Description36 added
        /// to the resources as well, to keep the one-index pattern.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod33Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description33")]
        HomingMethod33 = 33,

        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod34Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description34")]
        HomingMethod34 = 34,

        /// <summary>
        /// 35 is the highest defined value. Casting 36, for example, gives a HomingMethodMode with
        /// no member: Enum.IsDefined returns false, ToString yields "36", and no name or
        /// description attribute exists for it.
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingMethod35Direction")]
        [LocalizableDescription(typeof(Properties.Resources), "Description35")]
        HomingMethod35 = 35
    }
}
