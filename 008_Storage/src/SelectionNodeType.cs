namespace Storage
{
	/// <summary>
	/// Kind of a selection tree node, read from the node's "type" attribute by its exact name. It
	/// decides how resolving treats the node and which node class the tree builds for it.
	/// </summary>
	public enum SelectionNodeType : byte
	{
		TreeContainer,
		Tree,
		TreeRef,
		List,
		Type,
		SelectionClause,
		SelectionRule,
		ChoiceNode,
		ChoiceOf,
		RandomNode,
		RandomOf,
		OptionNode,
		DecisionTreeNode,
		LinkNode,
		LinkNodeRand,
		SiblingNodeLink,
		ActorLinkNode,
		TerminalNodeLink,
		TerminalNodeLinkRand,
		TerminalNodePred,
		TerminalNodeRand,
		First,
		Restriction,
		SelfSelection,
		SelfCollege,
		Player,
		EffectOwner,
		SubjectEnd,
		RimbalSkillContainer,
		Spell,
		Zaval,
		Perk,
		RandomPersonContainer,
		RandomTenantsContainer,
		EnrollmentPriceParametrs,
		GetScholarshipToSpend,
		StudyFactor,
		FromQueryParams,
		SimpleCase,
		ComplexCase,
		EncounterCharacter
	}
}
