/*
 * Upper-cases each character typed into the InputField on the same GameObject by hooking its
 * per-character validation callback when the component starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoUppercase : MonoBehaviour
{
    private InputField mainInputField;
 
    public void Start()
    {
        InputField ifield = GetComponent<InputField>();
        ifield.onValidateInput += delegate (string input, int charIndex, char addedChar)
        {
            return MyValidate(addedChar);
        };
    }
    
    // Returns the typed character in upper case.
    private char MyValidate(char charToValidate)
    {
        return char.ToUpper(charToValidate);
    }
}
