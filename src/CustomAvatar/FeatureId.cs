namespace CustomAvatar
{
	/// <summary>
	///     The features of an avatar, in the order that AvatarData keeps and stores them. Dress is the first;
	///     END (also COUNT and Count) is one past the last.
	/// </summary>
	public enum FeatureId
	{
		Dress,
		DressColor1,
		DressColor2,
		Ski,
		PlayerModel,
		Helmet,
		Gloves,
		StartingNumber,
		Boots,
		Bindings,
		SkinTone,
		Jersey,
		SkiDesign,
		Flag,
		END,
		/// <summary>
		/// Aliases of END, so all three equal the count of real features, 14.
		/// </summary>
		COUNT = END,
		Count = END
	}
}
