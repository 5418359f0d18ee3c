/*
 * Background and text colour pairs for status display levels; each subclass fixes one pair through
 * the base constructor, and the properties stay read-only afterwards.
 */
namespace CapPerformer.Other;

public abstract class StatusLevel {
    protected StatusLevel(string backgroundColor, string textColor) {
        BackgroundColor = backgroundColor;
        TextColor = textColor;
    }

    public string BackgroundColor { get; }
    public string TextColor { get; }
}

/// <summary>
/// Colours are plain strings that mix named colours and hex codes, so whatever consumes them must
/// parse both forms.
/// </summary>
public class StatusLevelNormal : StatusLevel {
    public StatusLevelNormal() : base("White", "Black") {}
}

public class StatusLevelOk : StatusLevel {
    public StatusLevelOk() : base("#B4FFA0", "Black") {}
}

public class StatusLevelWarning : StatusLevel {
    public StatusLevelWarning() : base("orange", "Black") {}
}

public class StatusLevelError : StatusLevel {
    public StatusLevelError() : base("red", "White") {}
}

public class StatusLevelInfo : StatusLevel {
    public StatusLevelInfo() : base("#FF007ACC", "White") {}
}
