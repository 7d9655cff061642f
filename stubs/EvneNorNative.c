/*
  Stand-in for the native SDK (libEvneNorNative), which is not to be had: a plain, small
  replacement so that the bridge's C# side runs. It draws one panel for the UI that is shown,
  answers subscriptions by the address's form and answers the store as a billing stand-in that
  is never paid, unless a test or the example marks a product paid through EvneNorStub_SetPaid.
  Built as libEvneNorNative.so by stubs/EvneNorNative.targets.
*/
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { float X, Y, Width, Height; } Rect;
typedef struct { float R, G, B, A; } Color;
typedef struct { float M[16]; } Matrix4; /* row by row, as Matrix4 in C# */

/* The callback table, in the order of Delegates.GetVTable. */
typedef struct
{
  int (*GetWidth)(void);
  int (*GetHeight)(void);
  void (*BeginScene)(void);
  void (*EndScene)(void);
  void (*SetBlendMode)(int mode);
  void *(*CreateImage)(int width, int height, int format, const void *data, int size);
  int (*UpdateImage)(void *image, Rect rect, const void *data, int size);
  void (*DestroyImage)(void *image);
  void (*DrawImage)(void *image, Matrix4 matrix, Rect rect, Color color);
  void (*DrawPrimitive)(void *image, Matrix4 matrix, const float *vertices, const float *texCoords,
                        const uint8_t *colors, int vertexCount);
  void (*DrawPrimitiveIndexed)(void *image, Matrix4 matrix, const float *vertices, const float *texCoords,
                               const uint8_t *colors, int vertexCount, const uint16_t *indices, int indexCount);
  void (*UI_OnDismiss)(void *handler);
  void (*UI_OnButtonPress)(void *handler, const char *id);
  void (*Subscription_OnWillSend)(void *handler);
  void (*Subscription_OnWasSent)(void *handler);
  void (*Subscription_OnSendFailed)(void *handler, const char *error);
  void (*Subscription_OnSendCancelled)(void *handler);
  void (*Subscription_OnWasReset)(void *handler);
  void (*Store_OnPurchaseFinished)(void *handler, void *requestId, const char *productId, int type, const char *extraMessage);
  int (*Store_OnRestoreProduct)(void *handler, void *requestId, const char *productId, int hasNext, const char *extraMessage);
  int (*Store_OnProductDetails)(void *handler, void *requestId, const char *productId, void *details, int hasNext,
                                const char *extraMessage);
} VTable;

typedef struct { char *id, *title, *description, *price; int paid; } Product;
typedef struct { Color color; void *handler; } UI;

enum { PURCHASE_SUCCEEDED, PURCHASE_FAILED };
enum { WILL_SEND, WAS_SENT, SEND_FAILED, SEND_CANCELLED, WAS_RESET, PURCHASE, RESTORE, DETAILS };

/* A reply queued by a request, delivered on the next Update. */
typedef struct Reply
{
  int kind;
  void *handler;
  intptr_t requestId;
  int state;
  char *text; /* the product id, a copy */
  Product *product;
  struct Reply *next;
} Reply;

#define IMAGE_SIZE 16

static VTable s_Host;
static int s_Initialized, s_Paused, s_Width, s_Height;
static void *s_Image;
static uint8_t s_Pixels[IMAGE_SIZE * IMAGE_SIZE * 4];
static Product *s_Products;
static int s_ProductCount;
static Reply *s_Replies, **s_LastReply = &s_Replies;
static intptr_t s_LastHandler, s_LastRequest;
static UI s_Dashboard = { { 0.2f, 0.4f, 0.8f, 1.0f }, NULL }, s_MoreGames = { { 0.9f, 0.5f, 0.1f, 1.0f }, NULL };
static UI *s_Shown;
static char s_Newsletter, s_TellAFriend, s_Rating, s_Reporting, s_Store, s_StoreInfo;

static char *Copy(const char *text)
{
  return strcpy(malloc(strlen(text) + 1), text);
}

static void Queue(int kind, void *handler, intptr_t requestId, int state, char *text, Product *product)
{
  Reply *reply = calloc(1, sizeof(Reply));
  reply->kind = kind;
  reply->handler = handler;
  reply->requestId = requestId;
  reply->state = state;
  reply->text = text;
  reply->product = product;
  *s_LastReply = reply;
  s_LastReply = &reply->next;
}

static Product *FindProduct(const char *id)
{
  for (int i = 0; i < s_ProductCount; i++)
    if (strcmp(s_Products[i].id, id) == 0)
      return &s_Products[i];
  return NULL;
}

static void ReadCatalogue(const char *assetsDir)
{
  char path[4096], line[1024];
  snprintf(path, sizeof(path), "%s/products.txt", assetsDir ? assetsDir : ".");
  FILE *file = fopen(path, "r");
  if (!file)
    return;
  while (fgets(line, sizeof(line), file))
  {
    line[strcspn(line, "\r\n")] = 0;
    char *fields[4], *rest = line;
    int count = 0;
    while (count < 4 && rest)
    {
      fields[count++] = rest;
      rest = count < 4 ? strchr(rest, '|') : NULL;
      if (rest)
        *rest++ = 0;
    }
    if (count < 4)
      continue;
    s_Products = realloc(s_Products, (s_ProductCount + 1) * sizeof(Product));
    s_Products[s_ProductCount++] = (Product){ Copy(fields[0]), Copy(fields[1]), Copy(fields[2]), Copy(fields[3]), 0 };
  }
  fclose(file);
}

static void Deliver(Reply *reply);

/* Takes the queued replies off the queue, delivers them when asked, and frees them. Replies
   queued while these are delivered wait for the next Update. */
static void TakeReplies(int deliver)
{
  Reply *reply = s_Replies;
  s_Replies = NULL;
  s_LastReply = &s_Replies;
  while (reply)
  {
    Reply *next = reply->next;
    if (deliver)
      Deliver(reply);
    free(reply->text);
    free(reply);
    reply = next;
  }
}

void SetDelegates(VTable vtable)
{
  s_Host = vtable;
}

void FinalizeClient(void)
{
  if (s_Image && s_Host.DestroyImage)
    s_Host.DestroyImage(s_Image);
  s_Image = NULL;
  for (int i = 0; i < s_ProductCount; i++)
  {
    free(s_Products[i].id);
    free(s_Products[i].title);
    free(s_Products[i].description);
    free(s_Products[i].price);
  }
  free(s_Products);
  s_Products = NULL;
  s_ProductCount = 0;
  TakeReplies(0);
  s_Shown = NULL;
  s_Initialized = s_Paused = 0;
}

/* Starts over: whatever an earlier call set up is forgotten first. */
int InitializeClient(const char *gameId, const char *langId, const char *dataDir, const char *cacheDir, const char *assetsDir)
{
  FinalizeClient();
  if (!gameId || !*gameId)
    return 0;
  s_Width = s_Host.GetWidth();
  s_Height = s_Host.GetHeight();
  for (int i = 0; i < IMAGE_SIZE * IMAGE_SIZE; i++)
  {
    s_Pixels[i * 4] = (uint8_t)(i * 16);
    s_Pixels[i * 4 + 1] = (uint8_t)i;
    s_Pixels[i * 4 + 2] = 128;
    s_Pixels[i * 4 + 3] = 255;
  }
  s_Image = s_Host.CreateImage(IMAGE_SIZE, IMAGE_SIZE, 0, s_Pixels, sizeof(s_Pixels));
  ReadCatalogue(assetsDir);
  s_Initialized = 1;
  return 1;
}

void Pause(void)
{
  s_Paused = 1;
}

void Resume(void)
{
  s_Paused = 0;
}

static void Deliver(Reply *reply)
{
  void *requestId = (void *)reply->requestId;
  switch (reply->kind)
  {
  case WILL_SEND: s_Host.Subscription_OnWillSend(reply->handler); break;
  case WAS_SENT: s_Host.Subscription_OnWasSent(reply->handler); break;
  case SEND_FAILED: s_Host.Subscription_OnSendFailed(reply->handler, "The address has no '@'."); break;
  case SEND_CANCELLED: s_Host.Subscription_OnSendCancelled(reply->handler); break;
  case WAS_RESET: s_Host.Subscription_OnWasReset(reply->handler); break;
  case PURCHASE:
    s_Host.Store_OnPurchaseFinished(reply->handler, requestId, reply->text, reply->state,
                                    reply->state == PURCHASE_SUCCEEDED ? NULL
                                    : reply->product ? "The product is not paid."
                                                     : "The product is not in the catalogue.");
    break;
  case RESTORE:
  {
    int left = 0;
    for (int i = 0; i < s_ProductCount; i++)
      left += s_Products[i].paid;
    if (!left)
      s_Host.Store_OnRestoreProduct(reply->handler, requestId, NULL, 0, NULL);
    for (int i = 0; i < s_ProductCount && left; i++)
      if (s_Products[i].paid && !s_Host.Store_OnRestoreProduct(reply->handler, requestId, s_Products[i].id, --left > 0, NULL))
        break;
    break;
  }
  case DETAILS:
    s_Host.Store_OnProductDetails(reply->handler, requestId, reply->text, reply->product, 0,
                                  reply->product ? NULL : "The product is not in the catalogue.");
    break;
  }
}

/* Draws the shown UI as one panel in the middle of the host's screen. */
static void Draw(UI *ui)
{
  float w = (float)s_Width, h = (float)s_Height;
  /* Pixels to clip space: x from 0..w to -1..1, y from 0..h to 1..-1. */
  Matrix4 matrix = { { 2 / w, 0, 0, -1, 0, -2 / h, 0, 1, 0, 0, 1, 0, 0, 0, 0, 1 } };
  Rect rect = { w / 4, h / 4, w / 2, h / 2 };
  Rect whole = { 0, 0, IMAGE_SIZE, IMAGE_SIZE };
  float x0 = rect.X, y0 = rect.Y, x1 = rect.X + rect.Width, y1 = rect.Y + rect.Height;
  float vertices[] = { x0, y0, x1, y0, x1, y1, x0, y1 };
  float texCoords[] = { 0, 0, 1, 0, 1, 1, 0, 1 };
  uint8_t colors[16];
  uint16_t indices[] = { 0, 1, 2, 2, 3, 0 };
  for (int i = 0; i < 4; i++)
  {
    colors[i * 4] = (uint8_t)(ui->color.R * 255);
    colors[i * 4 + 1] = (uint8_t)(ui->color.G * 255);
    colors[i * 4 + 2] = (uint8_t)(ui->color.B * 255);
    colors[i * 4 + 3] = (uint8_t)(ui->color.A * 255);
  }
  s_Host.SetBlendMode(1);
  s_Host.UpdateImage(s_Image, whole, s_Pixels, sizeof(s_Pixels));
  s_Host.DrawImage(s_Image, matrix, rect, ui->color);
  s_Host.DrawPrimitive(s_Image, matrix, vertices, texCoords, colors, 4);
  s_Host.DrawPrimitiveIndexed(s_Image, matrix, vertices, texCoords, colors, 4, indices, 6);
}

void Update(void)
{
  if (!s_Initialized || s_Paused)
    return;
  TakeReplies(1);
  if (s_Shown)
    Draw(s_Shown);
}

void *CreateDashboard(void) { return s_Initialized ? &s_Dashboard : NULL; }
void *CreateMoreGames(void) { return s_Initialized ? &s_MoreGames : NULL; }
void *GetNewsletter(void) { return s_Initialized ? &s_Newsletter : NULL; }
void *GetTellAFriend(void) { return s_Initialized ? &s_TellAFriend : NULL; }
void *GetRating(void) { return s_Initialized ? &s_Rating : NULL; }
void *GetReporting(void) { return s_Initialized ? &s_Reporting : NULL; }
void *GetStore(void) { return s_Initialized ? &s_Store : NULL; }
void *GetStoreInfo(void) { return s_Initialized ? &s_StoreInfo : NULL; }

void *CreateEventHandler(void)
{
  return (void *)++s_LastHandler;
}

void UI_Show(UI *ui, void *handler)
{
  ui->handler = handler;
  s_Shown = ui;
}

void Subscription_Send(void *subscription, const char *address, void *handler)
{
  Queue(WILL_SEND, handler, 0, 0, NULL, NULL);
  if (!*address)
    Queue(SEND_CANCELLED, handler, 0, 0, NULL, NULL);
  else if (!strchr(address, '@'))
    Queue(SEND_FAILED, handler, 0, 0, NULL, NULL);
  else
    Queue(WAS_SENT, handler, 0, 0, NULL, NULL);
}

void Subscription_Reset(void *subscription, void *handler)
{
  Queue(WAS_RESET, handler, 0, 0, NULL, NULL);
}

void *Store_Purchase(void *store, const char *productId, void *handler)
{
  Product *product = FindProduct(productId);
  int state = product && product->paid ? PURCHASE_SUCCEEDED : PURCHASE_FAILED;
  Queue(PURCHASE, handler, ++s_LastRequest, state, Copy(productId), product);
  return (void *)s_LastRequest;
}

void *Store_RestoreProducts(void *store, void *handler)
{
  Queue(RESTORE, handler, ++s_LastRequest, 0, NULL, NULL);
  return (void *)s_LastRequest;
}

void *Store_RequestProductDetails(void *store, const char *productId, void *handler)
{
  Queue(DETAILS, handler, ++s_LastRequest, 0, Copy(productId), FindProduct(productId));
  return (void *)s_LastRequest;
}

const char *ProductDetails_GetTitle(Product *details) { return details->title; }
const char *ProductDetails_GetDescription(Product *details) { return details->description; }
const char *ProductDetails_GetPrice(Product *details) { return details->price; }

/* For tests and the example only: the player's taps and the billing state. */
void EvneNorStub_PressButton(const char *id)
{
  if (s_Shown)
    s_Host.UI_OnButtonPress(s_Shown->handler, id);
}

void EvneNorStub_Dismiss(void)
{
  UI *ui = s_Shown;
  s_Shown = NULL;
  if (ui)
    s_Host.UI_OnDismiss(ui->handler);
}

void EvneNorStub_SetPaid(const char *id)
{
  Product *product = FindProduct(id);
  if (product)
    product->paid = 1;
}

int StrLen(const char *text)
{
  return (int)strlen(text);
}

void CopyMemory(void *dest, const void *source, int size)
{
  memcpy(dest, source, (size_t)size);
}
