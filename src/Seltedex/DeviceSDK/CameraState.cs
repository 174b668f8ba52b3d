/*
 * Two structs made only of public int fields and no methods, one with 36 fields and one with 7.
 * Being value types, they are copied on assignment or when passed by value, so edits to a copy do
 * not reach the original.
 */
using System.Drawing.Imaging;

namespace Seltedex.DeviceSDK
{
    public struct CCameraBasicInfo
    {
        public int nBrightness;
        public int fImageEnhancementEnable;
        public int nContrast;
        public int nSaturation;
        public int fSharpnessEnable;
        public int nSharpness;
        public int fWDREnable;
        public int nWDRLevel;
        public int fDeNoiseTNFEnable;
        public int fDeNoiseSNFEnable;
        public int nDeNoiseMode;
        public int nDeNoiseLevel;
        public int f2DDeNoiseEnable;
        public int n2DeNoiseStrength;
        public int fGammaEnable;
        public int nGammaStrength;
        public int nColor;
        public int nManualShutter;
        public int nManualGain;
        public int nManualGainR;
        public int nManualGainG;
        public int nManualGainB;
        public int fAWBEnable;
        public int fAGCEnable;
        public int nAGCLightBaseLine;
        public int nAGCShutterMin;
        public int nAGCShutterMax;
        public int nAGCGainMin;
        public int nAGCGainMax;
        public int fACSyncEnable;
        public int nACSyncDelay;
        public int nFilterMode;
        public int fDCEnable;
        public int fGrayImageEnable;
        public int nEnRedLightThreshold;
        public int nEdgeEnhance;
    }

    /// <summary>
    /// Shares the field name fAGCEnable with the struct above but no type link, so values must be
    /// copied field by field.
    /// </summary>
    public struct CCameraState
    {
        public int fAGCEnable;
        public int nShutter;
        public int nGain;
        public int fAWBEnable;
        public int nGainR;
        public int nGainG;
        public int nGainB;
    }
}
