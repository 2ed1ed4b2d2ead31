/// <summary>	The steps of teaching the wildcard consumable on the game page. </summary>

public enum FWildcardTeachingStates {
    NotTeaching,
    WildcardNotActive,
    WildcardPanelClosed,
    WildcardPanelStartedOpen,
    WildcardPanelOpen,
    WildcardUseButton,
    WildcardPlaceItem,
}
