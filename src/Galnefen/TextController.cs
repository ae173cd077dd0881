/*
 * Turns raw UI strings into TextMeshPro rich text. ProcessString first applies each configured
 * key/replacement pair in order, then swaps tokens of the form [MapName/ActionName] for sprite
 * tags or bold labels that show that action's binding on the current device. Awake makes the first
 * instance a persistent singleton and, when glyphs are on, builds the token table from the player
 * input's action maps, so the input manager singleton must already exist at that point. Glyph
 * strings are cached per token; when PlatformState reports a new primary input, the cache is
 * cleared and onRefreshAll tells listeners to reprocess their text.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;
using System;
using UnityEngine.InputSystem;
using Galnefen.AssetManagement;

namespace Galnefen {

public class TextController : AddressableMonoBehaviour {
    /// <summary>
    /// Raised after the glyph cache is cleared on an input switch, so subscribers can call
    /// ProcessString again and get glyphs for the new device.
    /// </summary>
    public static Action onRefreshAll;
    
    public static TextController I;

    [Header("Replacements")]
    public StringReplacementData[] replacementData;

    [Header("Glyphs")]
    public bool processControllerGlyphs = true;
    public List<ControllerGlyphMap> controllerGlyphs;
    public ControllerGlyphMap keyboardGlyphs;
    public ControllerGlyphMap fallbackGlyphs;
    /// <summary>
    /// Maps a token such as "[Player/Jump]" to its action; filled once in SetupGlyphActions.
    /// </summary>
    Dictionary<string, InputAction> inputActions;
    /// <summary>
    /// Maps a token to its finished glyph string for the current input device; emptied in
    /// OnChangeInput.
    /// </summary>
    Dictionary<string, string> cachedGlyphs;
    /// <summary>
    /// One buffer reused by every GetGlyph call and cleared at the start of each.
    /// </summary>
    StringBuilder stringBuilder = new StringBuilder();

    void Awake() {
        // A later instance destroys itself, so the first one stays and is never replaced.
        if(I != null) {
            Destroy(gameObject);
            return;
        }

        I = this;
        DontDestroyOnLoad(gameObject);

        if(processControllerGlyphs) {
            SetupGlyphActions();
        }
    }

    void OnEnable() {
        PlatformState.onChangePrimaryInput += OnChangeInput;
    }

    void OnDisable() {
        PlatformState.onChangePrimaryInput -= OnChangeInput;
    }

    public string ProcessString(string rawString) {
        string result = rawString;
        // Replacements run in array order on the output of the earlier ones, so a replacement
        // value that contains a later key gets expanded as well. A row with no key is skipped.
        foreach(StringReplacementData data in replacementData)
            foreach(StringReplacement replacement in data.replacements)
                if(!string.IsNullOrEmpty(replacement.key))
                    result = result.Replace(replacement.key, replacement.replacement);
            
        if(processControllerGlyphs)
            result = ProcessControllerGlyphs(result);
        
        return result;
    }

    void SetupGlyphActions() {
        inputActions = new Dictionary<string, InputAction>();
        cachedGlyphs = new Dictionary<string, string>();
        foreach(var actionMap in GalnefenInput.I.playerInput.actions.actionMaps) {
            foreach(var action in actionMap) {
                // Keys include the brackets: action Jump in map Player becomes "[Player/Jump]". A
                // repeated token overwrites the earlier entry.
                inputActions[$"[{actionMap.name}/{action.name}]" ] = action;
            }
        }
    }

    string ProcessControllerGlyphs(string text) {
        // Checks every known token on each call, but only tokens that appear in the text get a
        // glyph built and cached.
        foreach(var map in inputActions) {
            if(text.Contains(map.Key)) {
                if(!cachedGlyphs.ContainsKey(map.Key))
                    cachedGlyphs[map.Key] = GetGlyph(map.Value);
                text = text.Replace(map.Key, cachedGlyphs[map.Key]);
            }
        }
        return text;
    }

    public string GetGlyph(InputAction action) {
        (List<InputControl> controls, Gamepad usingGamepad) = GetGlyphContext(action);

        stringBuilder.Clear();
        foreach(var control in controls) {
            if(usingGamepad != null) {
                // Picks the map whose controllerId appears in the gamepad's name. SingleOrDefault
                // throws if more than one map matches, and when none matches, fallbackGlyphs is
                // used.
                ControllerGlyphMap glyphMap = controllerGlyphs.SingleOrDefault(cgm => usingGamepad.name.Contains(cgm.controllerId));
                if(glyphMap == null)
                    glyphMap = fallbackGlyphs;
                string spriteName = glyphMap.GetSpriteName(control.name, true);
                stringBuilder.Append($"<sprite name=\"{spriteName}\">");
            }
            else {
                // Keyboard and mouse path: the display name is used unless it is a single control
                // or whitespace character. A name with a space falls back to the control name; any
                // other name gets its first letter lowercased, so "A" becomes "a" before the
                // sprite lookup.
                string controlName = IsValidDisplayName(control.displayName) ? control.displayName : control.name;
                // Attempt to convert `W/Up Arrow` => `W`, etc
                if(controlName.Contains(" "))
                    controlName = control.name;
                // Attempt to convert `A` to `a` since TMP doesn't support caps
                else
                    controlName = char.ToLowerInvariant(controlName[0]) + controlName.Substring(1);
                
                string spriteName = keyboardGlyphs.GetSpriteName(controlName, false);
                // With no sprite for the name, the uppercased display or control name is shown in
                // bold brackets; for example, display name "Space" gives [SPACE].
                if(!string.IsNullOrEmpty(spriteName)){ 
                    stringBuilder.Append($"<sprite name=\"{spriteName}\">");
                }
                else if(!string.IsNullOrEmpty(controlName)) {
                    string referenceName = IsValidDisplayName(control.displayName) ? control.displayName : control.name;
                    stringBuilder.Append($"<b>[{referenceName.ToUpper()}]</b>");
                }
                else {
                    stringBuilder.Append($"<b>[UNKNOWN]</b>");
                }
            }

        }

        // An action with no binding that resolves for the current scheme gives [NONE].
        if(controls.Count == 0)
            stringBuilder.Append($"<b>[NONE]</b>");
        return stringBuilder.ToString();
    }

    (List<InputControl>, Gamepad) GetGlyphContext(InputAction action) {
        List<InputControl> controls = new List<InputControl>();
        Gamepad usingGamepad = null;

        InputBinding displayGroupMask = new InputBinding { groups = GalnefenInput.I.playerInput.currentControlScheme };

        int lastCompositeIndex = -1;
        bool IsResolvingCompositeBinding() { return lastCompositeIndex != -1; }

        for(int i = 0; i < action.bindings.Count; i++) {
            InputBinding binding = action.bindings[i];
            if(displayGroupMask.Matches(binding)) {
                // Composite parts must be consecutive. Example: parts at indices 3 to 6 each add a
                // control and move lastCompositeIndex forward, and a binding at index 7 that is
                // not a part, or a part that resolved nothing, ends the scan.
                if(IsResolvingCompositeBinding() && (!binding.isPartOfComposite || i != lastCompositeIndex + 1)) {
                    break;
                }

                if(PlatformState.isUsingGamepad) {
                    // Only Gamepad.current is searched, and GetGlyph uses that same gamepad to
                    // choose its glyph map.
                    InputControl control = InputControlPath.TryFindControl(Gamepad.current, binding.path);
                    if(control != null) {
                        usingGamepad = Gamepad.current;
                        controls.Add(control);
                    }
                }       
                else {
                    // It's weird that I need to look at both kb & mouse by path to have them show up
                    // For future reference keyboard/mouse/touch to find proper path for ExtractControlPath
                    InputControl control = InputControlPath.TryFindControl(Keyboard.current, binding.path);
                    // Keyboard is tried before mouse; a path that matches neither device adds
                    // nothing.
                    if(control == null)
                        control = InputControlPath.TryFindControl(Mouse.current, binding.path);

                    if(control != null)
                        controls.Add(control);
                }
                
                if(controls.Count > 0) { 
                    // The first ordinary binding that resolves ends the search, so only one
                    // non-composite binding is shown for each action.
                    if(!binding.isPartOfComposite)
                        break;

                    lastCompositeIndex = i;
                }
            }
        }

        return (controls, usingGamepad);
    }

    bool IsValidDisplayName(string displayName) {
        if(displayName.Length > 1)
            return true;

        // A single character that is a control or whitespace character is rejected, and the
        // control's name is used instead.
        if(Char.IsControl(displayName[0]))
            return false;
        
        if(Char.IsWhiteSpace(displayName[0]))
            return false;

        return true;
    }

    void OnChangeInput() {
        if(!processControllerGlyphs)
            return;

        // Clearing makes every token be rebuilt for the new device the next time ProcessString
        // sees it.
        cachedGlyphs.Clear();
        onRefreshAll?.Invoke();
    }
    
}
}
