// Stand-in for the RTLTMPro package: right-to-left text is kept as given, without reshaping.
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI
    {
        [UnityEngine.SerializeField] bool forceFix;
        public bool ForceFix { get => forceFix; set => forceFix = value; }
    }
}
