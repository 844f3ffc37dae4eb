using SubSonic;

namespace Wad.Elbert.Data
{
    /// <summary>
    /// A row of the "ChallengeCustom" table: a custom question, whose prompt the user writes.
    /// </summary>
    public class ChallengeCustom : ActiveRecord<ChallengeCustom>
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("ChallengeCustom", Columns.ChallengeCustomID);

        public ChallengeCustom()
            : base(Schema)
        {
        }

        public struct Columns
        {
            public static string ChallengeCustomID = @"challengeCustomID";
        }
    }
}
