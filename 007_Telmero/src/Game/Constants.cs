/*
 * Gathers compile-time game values: college names, skill, study, stress, relationship and bond
 * limits, money and shop counts, durations and relationship deltas. Every member is a const, so
 * its value is copied into any code that reads it when that code is compiled. Changing a value
 * here therefore needs callers in other assemblies rebuilt before they see it.
 */
using System;

namespace Telmero.Game
{
	[Serializable]
	public class Constants
	{
		public const string CollegeAranazName = "Aranaz";
		public const string CollegeAvilaName = "Avila";
		public const string CollegeDurandName = "Durand";
		public const string CollegeGodinaName = "Godina";
		public const string CollegeHediName = "Hedi";
		public const string CollegeMorvidusName = "Morvidus";
		public const string CollegeVerninName = "Vernin";

		public const int PassSkillLevel = 5;
		public const int ClazzesCountForCharacter = 6;
		public const int ClazzAbsenceReprimandLevel = 1;
		public const int ClazzSkillStep = 1;

		public const int EnchantChanceMaximum = 99;

		public const int AttributeMultiplier = 2;

		public const int RollPowerMinimum = 0;
		public const int DeusExMachinaRollPower = 1;

		public const int DefaultStudyLevel = 0;
		public const int DefaultStudyMinimum = 0;
		/// <summary>
		/// Study level defaults to 0 within a 0 to 10 range, and skills use the same 0 to 10
		/// bounds.
		/// </summary>
		public const int DefaultStudyMaximum = 10;
		public const int DefaultStressLevel = 0;
		public const int DefaultStressMinimum = 0;
		public const int DefaultRelationshipLevelInAcademy = 0;
		public const int DefaultRelationshipLevelInCollege = 1;
		/// <summary>
		/// Relationship spans -10 to 10, and the median marks at -5 and 5 sit halfway between zero
		/// and each end.
		/// </summary>
		public const int DefaultRelationshipMinimum = -10;
		public const int DefaultRelationshipMaximum = 10;
		public const int LowMedianRelationshipLevel = -5;
		public const int HighMedianRelationshipLevel = 5;
		public const int BondSubSkillMaximum = 10;
		public const int DefaultBondMaximum = 1;
		public const int DefaultBondMinimum = 0;
		public const int DefaultBondLevel = 0;
		public const int DefaultSkillMaximum = 10;
		public const int DefaultSkillMinimum = 0;
		public const int DefaultSkillLevel = 0;
		public const int DefaultSkillStep = 0;
		public const int DefaultMonsterSkillLevel = 1;

		public const int InfinityDurationTicks = 0;
		public const int RemoteTimeStep = 1000;
		/// <summary>
		/// Equal to Int32.MaxValue, so in unchecked arithmetic adding to a balance already at this
		/// value wraps around to a negative number.
		/// </summary>
		public const int MaxMoney = Int32.MaxValue;
		public const int MerchantItemCount = 20;
		public const int CatalogItemCount = 15;
		/// <summary>
		/// Catalog arrival delay bounds in days, 1 and 15.
		/// </summary>
		public const int CatalogMinArrivalDays = 1;
		public const int CatalogMaxArrivalDays = 15;

		public const int DefaultPaletteSize = 100;

		public const int EffectWithoutContainerDuration = 1;

		public const int UnsuccessImpressInstructorRelationshipDelta = -1;
		public const int SuccessImpressInstructorRelationshipDelta = 1;

		public const int DefaultMoneyMinimum = 0;

	}
}
