/* Stand-in of the renderer's scene-API bridge library (the renderer is not rebuilt). It exports every function
   that the add-in resolves, cdecl, and writes each call as one text line, its name and its arguments: into the
   file given to openFile until closeFile, or for the live link into the file named by the environment variable
   SCENEAPI_LIVE until disconnect. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

static FILE *out;

static void line(const char *format, ...)
{
    va_list args;
    if (!out)
        return;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
}

static void end(const char *call)
{
    line("%s", call);
    if (out)
        fclose(out);
    out = NULL;
}

int connectToKeyshot(const char *name, char *msg, int len)
{
    const char *path = getenv("SCENEAPI_LIVE");
    out = path ? fopen(path, "w") : NULL;
    if (!out) {
        snprintf(msg, len, "no renderer is running: SCENEAPI_LIVE names no file to write to");
        return 0;
    }
    line("connectToKeyshot %s", name);
    return 1;
}

void disconnect(void) { end("disconnect"); }

int openFile(const char *file)
{
    out = fopen(file, "w");
    line("openFile %s", file);
    return out != NULL;
}

void closeFile(void) { end("closeFile"); }
void beginTriangleObject(const char *name) { line("beginTriangleObject %s", name); }
void endTriangleObject(void) { line("endTriangleObject"); }
void addTriangle(int i0, int i1, int i2) { line("addTriangle %d %d %d", i0, i1, i2); }
void addVertex(float x, float y, float z) { line("addVertex %g %g %g", x, y, z); }
void addNormal(float x, float y, float z) { line("addNormal %g %g %g", x, y, z); }
void addUV(float u, float v) { line("addUV %g %g", u, v); }
void beginGroup(const char *name) { line("beginGroup %s", name); }
void endGroup(void) { line("endGroup"); }

void transform(const double *m)
{
    line("transform %g %g %g %g %g %g %g %g %g %g %g %g %g %g %g %g", m[0], m[1], m[2], m[3], m[4], m[5], m[6],
         m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
}

void setEmissive(int id, const char *name) { line("setEmissive %d %s", id, name); }
void setMetal(int id, const char *name, float r, float g, float b) { line("setMetal %d %s %g %g %g", id, name, r, g, b); }
void setPlastic(int id, const char *name, float r, float g, float b) { line("setPlastic %d %s %g %g %g", id, name, r, g, b); }
void setGlass(int id, const char *name, float r, float g, float b) { line("setGlass %d %s %g %g %g", id, name, r, g, b); }
void setDiffuse(int id, const char *name, float r, float g, float b) { line("setDiffuse %d %s %g %g %g", id, name, r, g, b); }
void setMaterial(int id) { line("setMaterial %d", id); }

void setCamera(float eyeX, float eyeY, float eyeZ, float dirX, float dirY, float dirZ, float upX, float upY,
               float upZ, int ortho, const float *fov)
{
    line("setCamera %g %g %g %g %g %g %g %g %g %d %g %g %g %g", eyeX, eyeY, eyeZ, dirX, dirY, dirZ, upX, upY, upZ,
         ortho, fov[0], fov[1], fov[2], fov[3]);
}

void addPointLight(const char *name, float intensity, const float *rgb)
{
    line("addPointLight %s %g %g %g %g", name, intensity, rgb[0], rgb[1], rgb[2]);
}

void addLineLight(const char *name, float intensity, float length, float width)
{
    line("addLineLight %s %g %g %g", name, intensity, length, width);
}

void addIesLight(const char *name, const char *ies) { line("addIesLight %s %s", name, ies); }
