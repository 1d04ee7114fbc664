/*
 * Rates the device at start-up as one integer: the shader level sets a base of 1000 to 3000, then
 * core count, VRAM, texture size and shadow support scale it up or down, and low RAM divides it.
 * For example, shader level 30, 4 cores, 512 MB VRAM, 4096 textures, shadows and 1500 MB RAM give
 * 3000×2×2×2×2/2 = 24000.
 */
using UnityEngine;

public class AutoQuality : MonoBehaviour {
	void Start ()
	{
		int intShaderLevel = SystemInfo.graphicsShaderLevel;

		int scoreMachine;
		int intMemory = SystemInfo.graphicsMemorySize;
		int intNbCPU = SystemInfo.processorCount;
		int intTextureSize = SystemInfo.maxTextureSize;
		bool boolShadows = SystemInfo.supportsShadows;
		int intRAM = SystemInfo.systemMemorySize;
		
		// Evaluating the graphics card.
		if (intShaderLevel < 10)
			scoreMachine = 1000;
		else if (intShaderLevel < 20)
			scoreMachine = 1300;
		else if (intShaderLevel < 30)
			scoreMachine = 2000;
		else 
			scoreMachine = 3000;
		
		// CPU
		if (intNbCPU >= 6)
			scoreMachine *= 3;
		else if (intNbCPU >= 3)
			scoreMachine *= 2;
		
		// VRAM
		if (intMemory >= 512)
			scoreMachine *= 2;
		else if (intMemory <= 128)
			scoreMachine /= 2;
		
		// Size of textures
		if (intTextureSize > 2048)
			scoreMachine *= 2;
		
		// Without shadow support the score is halved by integer division, so 1000 becomes 500.
		if (boolShadows)
			scoreMachine *= 2;
		
		else
			scoreMachine /= 2;
		
		// Evaluating RAM 
		if (intRAM < 500)
			scoreMachine /= 6;
		else if (intRAM < 1000)
			scoreMachine /= 4;
		else if (intRAM < 2000)
			scoreMachine /= 2;
	}
}
